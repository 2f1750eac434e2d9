/*
 * Entity Framework context over the message tables, built from a supplied connection string or
 * from the configured connection named MessageContext.
 */
namespace Peldevio.Afx.WinService.Messages
{
	using System;
	using System.Data.Entity;
	using System.Data.Entity.Core.Objects;
	using System.Data.Entity.Infrastructure;
	
	public class MessageContext : DbContext
	{
		public MessageContext(string connectionString)
			: base(connectionString)
		{
		}

		public MessageContext()
			: base("name=MessageContext")
		{
		}

		/// <summary>
		/// Throwing here stops Entity Framework from building the model by Code First conventions,
		/// so the model comes from the mapping metadata.
		/// </summary>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			throw new UnintentionalCodeFirstException();
		}
	
		public virtual DbSet<Message> Messages { get; set; }
		public virtual DbSet<Document> Documents { get; set; }
		public virtual DbSet<DocumentContent> DocumentContents { get; set; }
		public virtual DbSet<MailSetting> MailSettings { get; set; }
		public virtual DbSet<SmsSetting> SmsSettings { get; set; }
	
		public virtual int Pr_MessageCreateTemplatedEmails(Nullable<int> messageTemplateID)
		{
			// A missing ID becomes a typed int parameter with no value, so the procedure is still
			// called and receives null.
			var messageTemplateIDParameter = messageTemplateID.HasValue ?
				new ObjectParameter("MessageTemplateID", messageTemplateID) :
				new ObjectParameter("MessageTemplateID", typeof(int));
	
			return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("Pr_MessageCreateTemplatedEmails", messageTemplateIDParameter);
		}
	}
}
