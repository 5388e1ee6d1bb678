using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;

namespace PelsaTia.CommonHelper
{
    /// <summary>
    /// Zip helpers built on SharpZipLib, plus a recursive folder copy.
    /// </summary>
    public class UnZipFile
    {


		/// <summary>
		/// Writes one entry with the fixed name "ZippedFile", whatever FileToZip is called.
		/// </summary>
		public static void ZipFile (string FileToZip, string ZipedFile, int CompressionLevel, int BlockSize)
		{
			//Check if the file exists. If not, than throw exception.
			if (!File.Exists(FileToZip)) 
			{
				throw new  FileNotFoundException("The specified file " + FileToZip + " could not be found. Zipping aborderd");
			}

		
			//Open the FileToZip for reading
			FileStream StreamtoZip = new FileStream(FileToZip, FileMode.Open, FileAccess.Read);
			
			//Create the file, to which the content should be stored, and
			//open it for writing
			FileStream ZipFile = File.Create(ZipedFile);
			
			//Create a ZipOutputStream to create the zip file
			ZipOutputStream ZipStream = new ZipOutputStream(ZipFile);
			
			//Create a Zip ZipEntry named ZippedFile
			ZipEntry ZipEntry = new ZipEntry("ZippedFile");
			//add ZipEntry to the ZipFile
			ZipStream.PutNextEntry(ZipEntry);
			//Set the ZipOutputStreams CompressionLevel
			ZipStream.SetLevel(CompressionLevel);
			
			//Create a buffer to read the stream in blocks
			//Note: The size of the buffer should be chosen according to the size
			// of the StreamToZip. The bigger the StreamSize, the larger should be the
			// buffer size
			byte[] buffer = new byte[BlockSize];
			
			//A checked read operation reads the first block from the StreamToZip to See
			//if it is readable
			int BytesRead = StreamtoZip.Read(buffer, 0, buffer.Length);
			ZipStream.Write(buffer,0,BytesRead);
			try 
			{
				//read all the blocks of the StreamToZip till the end of it
				while (BytesRead < StreamtoZip.Length )
				{
					int BytesToRead = StreamtoZip.Read(buffer, 0, buffer.Length);
					
					ZipStream.Write(buffer, 0, BytesToRead);
					BytesRead += BytesToRead;
				}
			}
			catch (Exception ex)
			{ 
				throw ex;
			}
			
			//finish writing the ZIP file so that it is valid
			ZipStream.Finish();

			ZipStream.Close();
			StreamtoZip.Close();

		}

		/// <summary>
		/// Extracts every file entry below unzippath, keeping the folder structure of the entry
		/// names.
		/// </summary>
		public static void UnZip(string zipfilepath, string unzippath)
		{
			ZipInputStream zipStream=new ZipInputStream(File.OpenRead(zipfilepath));
			ZipEntry theEntry;
			while ((theEntry=zipStream.GetNextEntry())!=null)
			{
				string directoryName=Path.GetDirectoryName(unzippath);
				string fileName=Path.GetFileName(theEntry.Name);
                // Thumbs.db entries are never extracted, in any folder.
                if (fileName == "Thumbs.db")
                {
                    continue;
                }
				Directory.CreateDirectory(directoryName);
				
				if(fileName != String.Empty)
				{
					// Entries with a compressed size of zero produce no file.
					if (theEntry.CompressedSize== 0)
					{
						continue;
					}
                    
					// unzippath must end with a directory separator, because entry names are
					// appended to it directly. With "C:\out\" and entry "css/a.css" the file goes
					// to "C:\out\css\a.css".
					string entryPath = GetEntryPath(unzippath, theEntry.Name);
					// Null means the entry would resolve outside unzippath, for example through
					// "..", and it is skipped.
					if (entryPath == null)
					{
						continue;
					}

					directoryName = Path.GetDirectoryName(entryPath);
					Directory.CreateDirectory(directoryName);

					FileStream  entryStream = File.Create(entryPath);
					int size = 2048;
					byte[] data = new byte[2048];
					while(true)
					{
						// Read returns bytes of the current entry only, and 0 at its end.
						size=zipStream.Read(data, 0, data.Length);
						if (size > 0)
						{
							entryStream.Write(data,0,size);
						}
						else
						{
							break;
						}
					}
					entryStream.Close();				
					
				}
			}
			zipStream.Close();
		}

		private static string GetEntryPath(string unzippath, string entryName)
		{
			string basePath = Path.GetFullPath(unzippath);
			string fullPath = Path.GetFullPath(unzippath + entryName);
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			return fullPath;
		}

        public static void CopyFolder(string sourceFolder, string destFolder, string ignoreFileList)
        {
            if (!Directory.Exists(destFolder)) Directory.CreateDirectory(destFolder);
            //Copy the files from one directory to another directory one by one
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);

                // ignoreFileList is a substring test: a file is skipped when its name occurs
                // anywhere in the list. An empty list copies everything and overwrites existing
                // files. The same list applies in every subfolder.
                if (ignoreFileList != "" && ignoreFileList.Contains(name)) continue;
                else File.Copy(file, dest,true);                
            }
            //Copy the folder from one directory to another directory one by one
            string[] folders  = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest, ignoreFileList);   //recursive call
            }
        }
        /// <summary>
        /// Compress the file
        /// </summary>
        /// <param name="files">The file need to compress</param>
        /// <param name="zipFileName">The destnation path and file name</param>
        /// <param name="CompressionLevel">The Compress level</param>
        public static void Compress(List<System.IO.FileInfo> files, string zipFileName, int CompressionLevel)
        {
            //Create a new instance of the ZipOutputStream class
            ZipOutputStream outPutStream =
                new ZipOutputStream(File.Create(zipFileName));
            // Finish and Close run in finally, so the archive is closed even when a file fails
            // midway.
            try
            {
                //Set the compress level
                outPutStream.SetLevel(CompressionLevel);
                foreach (System.IO.FileInfo file in files)
                {
                    System.IO.FileStream fileStream = null;
                    try
                    {
                        // Files that cannot be opened for read and write, for example because
                        // another process holds them, are left out without error and are not
                        // deleted.
                        fileStream = file.Open(System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
                    }
                    catch
                    {
                        continue;
                    }

                    byte[] buffer = new byte[2048];
                    int read = 2048;   //A block 2048B
                    //Create a zip entry
                    ZipEntry zipEntry = new ZipEntry(System.IO.Path.GetFileName(file.Name));
                    // The entry time is the earlier of creation time and last write time.
                    zipEntry.DateTime = file.CreationTime > file.LastWriteTime ? file.LastWriteTime : file.CreationTime;
                    //Add the file to zip.
                    outPutStream.PutNextEntry(zipEntry);

                    while (true)
                    {
                        //Move bytes to StreamtoZip
                        read = fileStream.Read(buffer, 0, read);
                        if (!(read > 0))
                        {
                            break;
                        }
                        outPutStream.Write(buffer, 0, read);

                    }
                    fileStream.Close();
                    // Each source file is deleted once its data is in the archive.
                    file.Delete();
                }
            }

            finally
            {
                //Release source
                outPutStream.Finish();
                outPutStream.Close();
            }
        } 
    }
}
