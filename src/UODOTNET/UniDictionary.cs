namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// The dictionary of a file: a UniFile opened with the dictionary option.
	/// </summary>
	public class UniDictionary : UniFile
	{
		internal UniDictionary(UniSession pSession, string pFileName, int pOption)
			: base(pSession, pFileName, pOption)
		{
		}
	}
}
