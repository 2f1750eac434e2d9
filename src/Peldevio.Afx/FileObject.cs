/*
 * A file's bytes with its length, MIME type, extension, name and full name, as Pop3Message
 * attachments carry them.
 */
namespace Peldevio.Afx.ComponentModel
{
	public class FileObject
	{
		public byte[] Content { get; set; }
		public long Length { get; set; }
		public string MimeType { get; set; }
		public string Extension { get; set; }
		public string Name { get; set; }
		public string FullName { get; set; }
	}
}
