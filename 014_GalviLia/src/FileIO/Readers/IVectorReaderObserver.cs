namespace GalviLia.FileIO.Readers
{
    /// <summary>
    /// Observer of the reader to allow feedback during the documnent reading
    /// </summary>
    public interface IVectorReaderObserver
    {
        /// <summary>
        /// The path of the pdf or dwf
        /// </summary>
        string DocumentPath { get; set; }

        /// <summary>
        /// The number of page of the pdf
        /// </summary>
        int PageCount { get; set; }

        /// <summary>
        /// Set the selected page
        /// </summary>
        int SelectedPage { get; set; }

        /// <summary>
        /// Method to load the pdf file
        /// </summary>
        /// <param name="InputFilePath">The path of the pdf file</param>
        void LoadDocument(string InputFilePath);

        /// <summary>
        /// Method to implement if dialog is needed
        /// </summary>
        void ChoosePage();
    }
}
