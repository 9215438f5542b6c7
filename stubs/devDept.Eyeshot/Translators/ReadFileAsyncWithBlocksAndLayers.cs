// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.IO;

namespace devDept.Eyeshot.Translators
{
    /// <summary>A file reader that also reads layers, line types, text styles and block definitions.</summary>
    public abstract class ReadFileAsyncWithBlocksAndLayers : ReadFileAsync
    {
        protected ReadFileAsyncWithBlocksAndLayers(string fileName) : base(fileName)
        {
        }

        protected ReadFileAsyncWithBlocksAndLayers(Stream stream) : base(stream)
        {
        }

        public LayerKeyedCollection Layers { get; protected set; }
        public BlockKeyedCollection Blocks { get; protected set; }
        public LineTypeKeyedCollection LineTypes { get; protected set; }
        public TextStyleKeyedCollection TextStyles { get; protected set; }

        /// <summary>Adds the layers read that the environment does not have yet.</summary>
        public void FillLayers(Environment environment)
        {
            if (Layers == null) return;
            foreach (Layer layer in Layers)
            {
                if (!environment.Layers.Contains(layer.Name)) environment.Layers.Add(layer);
            }
        }

        public void FillLineTypes(Environment environment)
        {
            if (LineTypes == null) return;
            foreach (LineType lineType in LineTypes)
            {
                if (!environment.LineTypes.Contains(lineType.Name)) environment.LineTypes.Add(lineType);
            }
        }

        public void FillTextStyles(Environment environment)
        {
            if (TextStyles == null) return;
            foreach (TextStyle style in TextStyles)
            {
                if (!environment.TextStyles.Contains(style.Name)) environment.TextStyles.Add(style);
            }
        }

        /// <summary>Adds the block definitions read; a block of the same name already there is kept.</summary>
        public void FillBlocks(Environment environment)
        {
            if (Blocks == null) return;
            foreach (Block block in Blocks)
            {
                if (!environment.Blocks.Contains(block.Name)) environment.Blocks.Add(block);
            }
        }

        /// <summary>Drawing files carry no render materials, so there is nothing to add.</summary>
        public void FillMaterials(Environment environment)
        {
        }

        public override void AddToScene(Environment environment)
        {
            FillLayers(environment);
            FillLineTypes(environment);
            FillTextStyles(environment);
            FillBlocks(environment);
            base.AddToScene(environment);
        }
    }
}
