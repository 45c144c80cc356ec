/*
 * Defines the contract for records that move to and from byte packets and are stored through
 * SQLite, each supplying its own table name and commands.
 */
#region using directives

using System;


using System.Data.SQLite;




#endregion



namespace TorviTra
{
	public interface IPacket
	{
		byte[] ConvertToPacket();
		/// <summary>
		/// The offset is passed by reference so a reader can advance it past the bytes it consumed.
		/// </summary>
		void ReadFromPacket(byte[] packet, ref int offset);
		void ReadFromDataReader(SQLiteDataReader reader);
		SQLiteCommand GetInsertCommand();
		SQLiteCommand GetUpdateCommand();
		SQLiteCommand GetDeleteCommand();
		SQLiteCommand GetSelectCommand();
		SQLiteCommand GetSelectFromDateCommand(DateTime fromDate);
		string GetTableName();
	}
}
