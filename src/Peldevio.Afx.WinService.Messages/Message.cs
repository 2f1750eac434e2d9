/*
 * An entity for one queued outgoing message, with its addresses, text and send state; the tests
 * use MessageTypeID 1 for email and 2 for SMS. In the tests, SentDate is set on success, Retries
 * rises on each failure, and rows with IsCancelled set are left alone.
 */
namespace Peldevio.Afx.WinService.Messages
{
    using System;
    
    public class Message
    {
        public long MessageID { get; set; }
        public byte MessageTypeID { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Subject { get; set; }
        public string MessageText { get; set; }
        public bool IsHtml { get; set; }
        public Nullable<System.DateTime> SentDate { get; set; }
        public int Retries { get; set; }
        public bool IsCancelled { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public System.DateTime UpdatedDate { get; set; }
    }
}
