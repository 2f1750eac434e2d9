/*
 * An entity for one stored file of a Document: its name, MIME type and raw bytes, linked by
 * DocumentID.
 */
namespace Peldevio.Afx.WinService.Messages
{
    public class DocumentContent
    {
        public long DocumentContentID { get; set; }
        public long DocumentID { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        public byte[] ContentBLOB { get; set; }
    
        public virtual Document Document { get; set; }
    }
}
