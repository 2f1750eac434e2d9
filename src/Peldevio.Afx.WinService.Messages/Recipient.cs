/*
 * Value type pairing an address with its To, Cc or Bcc role; the one-argument constructor defaults
 * to To.
 */
namespace Peldevio.Afx.WinService.Messages
{
	public enum RecipientType
	{
		To,
		Cc,
		Bcc
	}

	public struct Recipient
	{
		public Recipient(string address)
			: this(RecipientType.To, address)
		{
		}

		public Recipient(RecipientType type, string address)
		{
			Type = type;
			Address = address;
		}

		public RecipientType Type;
		public string Address;
	}
}
