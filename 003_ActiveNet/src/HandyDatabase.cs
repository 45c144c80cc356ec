using System;
using System.Linq;
using System.IO;
using System.Data.SQLite;
using System.Globalization;
using System.Windows.Forms;

namespace ActiveNet
{
    /// <summary>
    /// This class provides functionality to read a handy (cartridge calibration library) file.
    /// It takes a path to the library file that it will work with.  Be sure to 
    /// check that the file exists at the path before trying to instantiate this class.
    /// </summary>
    class HandyDatabase
    {
        private readonly string _handyPath = "";

        /// <summary>
        /// Init the DB object.
        /// </summary>
        /// <param name="handyPath">Path to a cartridge calibration library file.  See naming in BrivoNia applications.</param>
        internal HandyDatabase(string handyPath)
        {
            this._handyPath = handyPath;
        }
      
        /// <summary>
        /// This function reads in cartridge calibration data.  The provided 
        /// cartridge ID is used to make the read, and the data is returned
        /// in string form, delimited by commas.  All the data is delimited
        /// equally, so the parsing function of your choice can conveniently 
        /// parse the string after this call.  The first number will be the
        /// cartridge ID, the second will be the number of parameters returned.
        /// These two will be followed by the specified number of numeric
        /// parameters.
        /// </summary>
        /// <param name="cartridgeId">Choose between 1-6.  ActiveNet only supports user cartridges, so this should only be 1-3 usually.</param>
        /// <param name="data">A string is returned containing the cal data</param>
        /// <param name="version">The layout version the data was read from, 0 if nothing was found.</param>
        /// <returns></returns>
        internal bool ReadCalibrationData(UInt32 cartridgeId, ref string data, out int version)
        {
            // The first layout is tried first. The second is read only when the first finds no
            // entry or throws. If neither matches, data is left as it was passed in.
            if (ReadCalibrationDataV1(cartridgeId, ref data, out version))
                return true;
            if (ReadCalibrationDataV2(cartridgeId, ref data, out version))
                return true;
            return false;
        }

        private bool ReadCalibrationDataV1(UInt32 cartridgeId, ref string data, out int version)
        {
            bool found = false;
            try
            {
                version = 0;
                //open the file for reading              
                FileStream fs = new FileStream(this._handyPath, FileMode.Open, FileAccess.Read, FileShare.None);

                //read file header
                UInt16 headerLength = 0;
                UInt16 numCarts = 0;
                headerLength = (UInt16)fs.ReadByte();
                // Header fields are 16-bit little-endian. For example, bytes 0x10 0x00 give 16.
                headerLength = (UInt16)(headerLength + fs.ReadByte() * 256);
                numCarts = (UInt16)fs.ReadByte();
                numCarts = (UInt16)(numCarts + fs.ReadByte() * 256);
                
                //position to the table of contents
                fs.Seek(headerLength, SeekOrigin.Begin);

                //read until we've found the right cartridge id, then quit.
                for (int i = 0; (i < numCarts) && (!found); i++)
                {
                    // Each table entry holds a 2-byte id and a 1-byte parameter count, followed by
                    // 2 bytes per parameter.
                    int id = fs.ReadByte() + (fs.ReadByte() * 256);
                    int numParameters = fs.ReadByte();
                    //make sure this is the right one
                    if (id == cartridgeId)
                    {
                        data = "";
                        data += id.ToString(CultureInfo.InvariantCulture);
                        data += "," + numParameters.ToString(CultureInfo.InvariantCulture);
                        for (int j = 0; j < numParameters; j++)
                        {
                            // Parameters are unsigned 16-bit values, so they range from 0 to
                            // 65535.
                            int x = fs.ReadByte() + (fs.ReadByte() * 256);
                            data += "," + x.ToString(CultureInfo.InvariantCulture);
                        }
                        //done waiting
                        found = true;
                        version = 1;
                    }
                    else //keep looking
                    {
                        //scoot past these calibrations since they're not what we're looking for, just 2 bytes each
                        fs.Seek(2 * numParameters, SeekOrigin.Current);
                    }
                }

                //close out
                fs.Close();
            }
            catch { found = false; version = 0; }

            return found;
        }

        private bool ReadCalibrationDataV2(UInt32 cartridgeId, ref string data, out int version)
        {
            bool found = false;
            try
            {
                version = 0;
                //open the file for reading              
                FileStream fs = new FileStream(this._handyPath, FileMode.Open, FileAccess.Read, FileShare.None);

                //read file header
                int headerLength = 0;
                int numCarts = 0;

                headerLength = fs.ReadByte();
                headerLength += fs.ReadByte() << 8;
                numCarts = fs.ReadByte();
                numCarts += fs.ReadByte() << 8;

                //position to the table of contents
                fs.Seek(headerLength, SeekOrigin.Begin);

                // just skip the table of contents, it's there mostly for debugging anyway
                for (int i = 0; (i < numCarts) && (!found); i++)
                {
					// The entry id is not needed here; only the count is used, to skip the entry.
					fs.ReadByte();
					fs.ReadByte();
					int numParameters = fs.ReadByte();

					fs.Seek(2 * numParameters, SeekOrigin.Current);
                }

				// continue reading until we've found the right cartridge id, then quit.
				while (true)
				{
					// The block start is kept so any block can be skipped using its size byte,
					// whatever its type.
					long pos = fs.Position;

					// read the size of the next block
					int blockSize = fs.ReadByte();

					// blockSize < 0 indicates we've reached the end of the file
					if (blockSize <= 0)
						break;

					// these are the fixed fields in any block
					int blockType = fs.ReadByte();
					// The fixed fields take 11 bytes after the size byte. With the size byte, a
					// block is 12 bytes plus 2 per parameter.
					int c1 = fs.ReadByte() + (fs.ReadByte() << 8);
					int c2 = fs.ReadByte() + (fs.ReadByte() << 8);
					int c3 = fs.ReadByte();
					int c4 = fs.ReadByte();
					int calType = fs.ReadByte();
					int id = fs.ReadByte() + (fs.ReadByte() << 8);
					int numParameters = fs.ReadByte();

					if (cartridgeId == id)
					{
						// type 2 blocks are the newer cal blocks
						if (blockType != 2)
						{
							// Only type 2 blocks are returned. A matching id in another block type
							// is skipped, and the search goes on.
							fs.Position = pos + blockSize;
							continue;
						}

						data = "";
						data += id.ToString(CultureInfo.InvariantCulture);
						data += "," + numParameters.ToString(CultureInfo.InvariantCulture);

						for (int j = 0; j < numParameters; j++)
						{
							int x = fs.ReadByte() + (fs.ReadByte() << 8);
							data += "," + x.ToString(CultureInfo.InvariantCulture);
						}

						// The five fixed fields follow the parameters but are not counted in
						// numParameters. With 3 parameters, the string holds 10 numbers.
						data += "," + c1.ToString(CultureInfo.InvariantCulture);
						data += "," + c2.ToString(CultureInfo.InvariantCulture);
						data += "," + c3.ToString(CultureInfo.InvariantCulture);
						data += "," + c4.ToString(CultureInfo.InvariantCulture);
						data += "," + calType.ToString(CultureInfo.InvariantCulture);

						found = true;
						// Only type 2 blocks reach this point, so this is always 2.
						version = blockType;

						break;
					}
					else //keep looking
					{
						fs.Position = pos + blockSize;
					}
				}

                //close out
                fs.Close();
            }
            catch
            {
                found = false;
                version = 0;
            }

            return found;
        }
        /// <summary>
        /// This function reads the creation date stored in the header of the
        /// cartridge calibration library.  If it cannot be read, the user is
        /// warned and a default date is returned.
        /// </summary>
        /// <returns>Datetime value</returns>
        internal DateTime ReadCreationDate()
        {
            FileStream fs = null;
            // If the date cannot be read, the default DateTime value is returned.
            DateTime dateTime = new DateTime();
            try
            {

                //open the file for reading              
                fs = new FileStream(this._handyPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                //read past the first 8 bytes of the shaType field
                for (int i = 0; i < 8; i++)
                    fs.ReadByte();
                // Read the next 21 bytes (with a forced '<' and '>')
                string _dateTimeString = "";
                // The format is 21 characters: '>' plus 19 date-time characters plus '<'. Each
                // byte is taken as one character.
                for (int i = 0; i < 21; i++)
                    _dateTimeString += ((char)fs.ReadByte()).ToString();
                // Verify the string has a header and a footer.
                dateTime =  DateTime.ParseExact(_dateTimeString, ">yyyy/MM/dd HH:mm:ss<", CultureInfo.InvariantCulture);
                fs.Close();
            }
            catch
            {
                fs?.Close();
                // The warning is shown for any failure to open or parse, not only for a missing
                // file.
                MessageBox.Show("The latest cartridge calibration library MUST be installed as soon as possible. Some features of ActiveNet will not be available until this is done.", "Missing cartridge library", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
                       
            return dateTime;
        }
    }
}
