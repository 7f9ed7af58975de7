using System;
using System.Data;
using Mediachase.Velbero.Data;
using Mediachase.Velbero.Data.Sql;
using System.Data.SqlClient;
using System.IO;

namespace Mediachase.Velbero.Data.Meta
{
	public class FileInfo
	{
		/// <summary>
		/// Chunk size for copying the incoming stream into the blob column, so a large upload is
		/// never held in memory all at once.
		/// </summary>
		private const int BufferSize = 655360;

		private int? _id = null;
		private Guid _fileUID;
		private string _name;
		private int _length = 0;
		private string _contentTypeString = null;

		public Guid FileUID
		{
			get { return _fileUID; }
		}

		/// <summary>
		/// ID file
		/// </summary>
		public int? Handle
		{
			get { return _id; }
		}

		public string Name
		{
			get { return _name; }
		}

		public int Length
		{
			get { return _length; }
		}

		/// <summary>
		/// Resolved lazily and cached. Rows matching the file's extension and the empty-extension
		/// fallback row are read; a non-empty content type of a matching row replaces an earlier
		/// value, and the fallback's only an empty one, so a specific match wins over the fallback.
		/// </summary>
		public string ContentType
		{
			get
			{
				// Get extenstion of name. Check extension to determine ContentType
				if (_contentTypeString == null)
				{
					string ext = System.IO.Path.GetExtension(this.Name);
					// GetExtension returns the leading dot, which the Extension column is compared
					// without.
					ext = ext.TrimStart('.');

					mcmd_MetaFileContentTypeRow[] rows = mcmd_MetaFileContentTypeRow.List(
						new FilterElement[]
						{
							new OrBlockFilterElement(new FilterElement[]
							{
								FilterElement.EqualElement("Extension", ext),
								FilterElement.EqualElement("Extension", string.Empty)
							})
						}
					);

					foreach (mcmd_MetaFileContentTypeRow row in rows)
					{
						// The first row is taken even if empty; later rows overwrite only with a
						// non-empty value, and the fallback row only a value that is still empty.
						if (_contentTypeString == null || (row.ContentTypeString != string.Empty && (row.Extension != string.Empty || _contentTypeString == string.Empty)))
							_contentTypeString = row.ContentTypeString;
					}
				}

				return _contentTypeString;
			}
		}

		/// <summary>
		/// Inserts a metadata row with zero length before any body exists, so Handle is valid for
		/// OpenWrite afterwards.
		/// </summary>
		public FileInfo(string fileName)
		{
			_name = System.IO.Path.GetFileName(fileName);
			_fileUID = Guid.NewGuid();

			mcmd_MetaFileRow row = new mcmd_MetaFileRow();

			row.FileUID = _fileUID;
			row.FileName = _name;
			row.Length = 0;
			row.Update();

			_id = row.FileId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileInfo"/> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="stream">The stream.</param>
		public FileInfo(string fileName, Stream stream)
			: this(fileName)
		{
			// OpenWrite refuses to run without an ambient transaction, so one is opened here and
			// committed only after the whole stream is copied.
			using (SqlTransactionScope transaction = SqlContext.Current.BeginTransaction())
			{
				byte[] buffer = new byte[BufferSize];
				int totalBytes = 0;
				using (Stream myStream = OpenWrite())
				{
					int bytesRead = 0;
					do
					{
						// Read may return fewer bytes than requested; the loop ends only when it
						// returns 0, and writing 0 bytes on that last pass is harmless.
						bytesRead = stream.Read(buffer, 0, buffer.Length);

						myStream.Write(buffer, 0, bytesRead);
						totalBytes += bytesRead;
					} while (bytesRead > 0);
					myStream.Flush();
				}
				_length = totalBytes;
				transaction.Commit();
			}
		}

		internal FileInfo(int Handle)
		{
			mcmd_MetaFileRow row = new mcmd_MetaFileRow(Handle);
			_id = row.FileId;
			_fileUID = row.FileUID;
			_name = row.FileName;
			_length = row.Length;
		}

		internal FileInfo(int handle, Guid uid, string fileName, int length)
		{
			_id = handle;
			_fileUID = uid;
			_name = fileName;
			_length = length;
		}

		/// <summary>
		/// Exactly one row must match; zero or several matches both throw FileNotExistsException.
		/// </summary>
		public FileInfo(Guid FileUID)
		{
			mcmd_MetaFileRow[] rows = mcmd_MetaFileRow.List(
				new FilterElement[] { FilterElement.EqualElement("FileUID", FileUID) });

			if (rows.Length == 1)
			{
				_id = rows[0].FileId;
				_fileUID = rows[0].FileUID;
				_name = rows[0].FileName;
				_length = rows[0].Length;
			}
			else
				throw new FileNotExistsException();
		}

		public Stream OpenRead()
		{
			// Reading needs no transaction, unlike OpenWrite and OpenReadWrite.
			SqlParameter[] oParam = new SqlParameter[] 
			{ 
				SqlHelper.SqlParameter("@FileId", SqlDbType.Int, _id.Value) 
			};

			return new SqlBlobStream("mcmd_MetaFile", "Body", SqlBlobAccess.Read, oParam);
		}

		public Stream OpenWrite()
		{
			// The blob stream writes inside the current transaction, so callers must begin one
			// first and commit after disposing the stream.
			if (SqlContext.Current.Transaction == null)
				throw new Exception("Transaction is not started");

			SqlParameter[] oParam = new SqlParameter[] 
			{ 
				SqlHelper.SqlParameter("@FileId", SqlDbType.Int, _id.Value) 
			};

			return new SqlBlobStream("mcmd_MetaFile", "Body", SqlBlobAccess.Write, oParam);
		}

		public Stream OpenReadWrite()
		{
			if (SqlContext.Current.Transaction == null)
				throw new Exception("Transaction is not started");

			SqlParameter[] oParam = new SqlParameter[] 
			{ 
				SqlHelper.SqlParameter("@FileId", SqlDbType.Int, _id.Value) 
			};

			return new SqlBlobStream("mcmd_MetaFile", "Body", SqlBlobAccess.ReadWrite, oParam);
		}
	}
}
