namespace Peldevio.Afx.Services
{
	/// <summary>
	/// A worker that the service host runs.
	/// </summary>
	public interface IExecutable
	{
		/// <summary>
		/// Workers implement this alongside Worker, so hosts cast a Worker to run it.
		/// </summary>
		void Run();
	}
}
