/*
 * Entity class for a stored document row; MessageDatabase ties a document to a message through
 * EntityID and ItemID and reads its content rows through DocumentContents.
 */
namespace Peldevio.Afx.WinService.Messages
{
    using System;
    using System.Collections.Generic;
    
    public class Document
    {
        public Document()
        {
            // Starts with an empty set so contents can be added without a null check.
            this.DocumentContents = new HashSet<DocumentContent>();
        }
    
        public long DocumentID { get; set; }
        public int EntityID { get; set; }
        public long ItemID { get; set; }
        public string Description { get; set; }
        public bool IsCancelled { get; set; }
        public long CreatedByID { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public System.DateTime UpdatedDate { get; set; }
        public short DocumentMimeTypeID { get; set; }
        public long DocumentStoreLocationID { get; set; }
        public short DocumentTypeID { get; set; }
        public string Title { get; set; }
    
        public virtual ICollection<DocumentContent> DocumentContents { get; set; }
    }
}
