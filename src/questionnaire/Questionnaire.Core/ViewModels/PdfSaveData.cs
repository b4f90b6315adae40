/*
 * Event data for a PDF save: the saved bytes, the count of leading pages kept as the original
 * document, and the file name.
 */
using System;
namespace Questionnaire.Core.ViewModels
{
    public class PdfEventArgs : EventArgs
    {
        public byte[] Content;
        public int MinPdfPages;
        public string Filename;
        public PdfEventArgs(byte[] content, int minPdfPages, string filename)
        {
            Content = content;
            MinPdfPages = minPdfPages;
            Filename = filename;
        }
    }
}
