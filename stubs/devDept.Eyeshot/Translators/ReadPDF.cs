// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    /// <summary>
    /// PDF reader. The stand-in reads no vector content: it counts the document's pages and gives
    /// each an empty list of entities, with empty layer, block and text style tables.
    /// </summary>
    public class ReadPDF : ReadFileAsyncWithBlocksAndLayers
    {
        public ReadPDF(string fileName) : base(fileName)
        {
        }

        /// <summary>The entities of each page, in page order.</summary>
        public List<List<Entity>> Pages { get; private set; } = new List<List<Entity>>();

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            Layers = new LayerKeyedCollection();
            Blocks = new BlockKeyedCollection();
            LineTypes = new LineTypeKeyedCollection();
            TextStyles = new TextStyleKeyedCollection();
            Pages = new List<List<Entity>>();

            int count = CountPages(File.ReadAllBytes(FileName));
            for (int i = 0; i < count; i++)
                Pages.Add(new List<Entity>());
            Entities = new Entity[0];
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, FileName));
        }

        /// <summary>The number of page objects: "/Type /Page" not followed by "s" (which names the page tree).</summary>
        private static int CountPages(byte[] content)
        {
            string text = Encoding.GetEncoding(28591).GetString(content);
            int count = 0;
            int at = 0;
            while ((at = text.IndexOf("/Type", at, StringComparison.Ordinal)) >= 0)
            {
                at += 5;
                int i = at;
                while (i < text.Length && (text[i] == ' ' || text[i] == '\r' || text[i] == '\n')) i++;
                if (string.CompareOrdinal(text, i, "/Page", 0, 5) == 0 && (i + 5 >= text.Length || text[i + 5] != 's'))
                    count++;
            }
            return count;
        }
    }
}
