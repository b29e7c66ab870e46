/*
 * Holds a school id kept as text, a file name, HTML, CSS and a flag for emailing a PDF.
 */
namespace jalbeLia.Data.Models
{
    public class PdfOutput
    {
        public string SchoolId { get; set; }
        public string FileName { get; set; }
        public string Html { get; set; }
        public string Css { get; set; }
        public bool EmailPdf { get; set; }
    }
}
