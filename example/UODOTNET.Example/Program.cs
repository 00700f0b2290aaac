using System;

namespace PRIRITRO.UODOTNET.Example
{
	/// <summary>
	/// Opens a session, writes two records to a file, reads one back, selects the file and prints
	/// the ids, then closes the session.
	/// Usage: UODOTNET.Example host port user password account [file]
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 5)
			{
				Console.Error.WriteLine("usage: UODOTNET.Example host port user password account [file]");
				return 2;
			}
			string fileName = args.Length > 5 ? args[5] : "DEMO";
			UniSession session = UniObjects.OpenSession(args[0], int.Parse(args[1]), args[2], args[3], args[4]);
			try
			{
				string fm = session.GetMarkCharacter(1).ToString();
				UniFile file = session.CreateUniFile(fileName);
				file.Write("1", "Ada Lovelace" + fm + "London");
				file.Write("2", "Grace Hopper" + fm + "New York");
				Console.WriteLine("wrote records 1 and 2 to " + fileName);

				UniDynArray record = file.Read("1");
				Console.WriteLine("read 1: name=" + record.Extract(1) + " city=" + record.Extract(2));

				UniSelectList list = session.CreateUniSelectList(0);
				list.Select(file);
				Console.WriteLine("selected ids: " + string.Join(" ", list.ReadListAsStringArray()));
				file.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("the server answered: " + e.Message);
				return 1;
			}
			finally
			{
				UniObjects.CloseSession(session);
			}
			return 0;
		}
	}
}
