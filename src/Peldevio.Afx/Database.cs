/*
 * Wraps a DbContext that it takes in and disposes along with itself. GetByID finds an entity by
 * its primary key, Update marks an entity as wholly modified, and nothing is written until Save
 * calls SaveChanges.
 */
namespace Peldevio.Afx.ComponentModel
{
	using System;
	using System.Data.Entity;
	using System.Data.Entity.Core.Metadata.Edm;
	using System.Data.Entity.Infrastructure;

	/// <summary>
	/// Data access through an Entity Framework context.
	/// </summary>
	public class Database<TContext> : IDisposable where TContext : DbContext
	{
		public Database(TContext context)
		{
			Context = context;
		}

		public TContext Context { get; }

		public T GetByID<T>(object id) where T : class
		{
			// Find wants the key's own type
			var key = ((IObjectContextAdapter)Context).ObjectContext.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers[0];
			// Find needs the id in the key's own CLR type, so an int 1 given for a byte key such
			// as MailSettingID becomes (byte)1; a value that can't convert makes ChangeType throw.
			var keyType = ((PrimitiveType)key.TypeUsage.EdmType).ClrEquivalentType;

			return Context.Set<T>().Find(Convert.ChangeType(id, keyType));
		}

		public void Update<T>(T entity) where T : class
		{
			Context.Entry(entity).State = EntityState.Modified;
		}

		public void Save()
		{
			Context.SaveChanges();
		}

		public void Dispose()
		{
			Context.Dispose();
		}
	}
}
