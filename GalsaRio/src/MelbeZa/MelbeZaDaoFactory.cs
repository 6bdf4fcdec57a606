namespace GalsaRio.MelbeZa
{
	/// <summary>
	/// Creates a new MelbeZaDao on every call, so each caller gets its own data set and its own
	/// MelbezaSettingsUpdated subscribers.
	/// </summary>
	public static class MelbeZaDaoFactory
	{
		public static IMelbeZaDao CreateMelbeZaDao()
		{
			return new MelbeZaDao();
		}
	}
}
