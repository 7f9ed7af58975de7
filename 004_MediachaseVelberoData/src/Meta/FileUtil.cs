/*
 * Stores uploaded files as rows in a temporary table and later moves them to the permanent file
 * table. Reads are routed by whether a UID still has a temporary row. CreateTemporaryFile first
 * runs the cleanup procedure, then inserts a row under a new UID and streams the input into its
 * Body column inside one transaction. GetFileName, GetContentType and OpenRead use the temporary
 * row only when exactly one matches, and otherwise fall back to the permanent file.
 */
using System;
using System.IO;
using Mediachase.Velbero.Data.Sql;
using System.Data.SqlClient;
using System.Data;

namespace Mediachase.Velbero.Data.Meta
{
	public static class FileUtil
	{
		/// <summary>
		/// Copy buffer of 640 KiB (655360 / 1024 = 640).
		/// </summary>
		private const int BufferSize = 655360;

		public static Guid CreateTemporaryFile(string FileName, Stream inputStream)
		{
			// Every new upload first runs the cleanup procedure.
			CleanUp();
			using (TransactionScope ts = DataContext.Current.BeginTransaction())
			{
				mcmd_TmpMetaFileRow row = new mcmd_TmpMetaFileRow();
				row.FileUID = Guid.NewGuid();
				row.FileName = FileName;
				// The row is saved before the blob stream opens, because the stream locates the
				// row through its TmpFileId.
				row.Update();
				byte[] buffer = new byte[BufferSize];
				int readed;
				using (Stream stream = new SqlBlobStream("mcmd_TmpMetaFile", "Body", SqlBlobAccess.Write, SqlHelper.SqlParameter("@TmpFileId", SqlDbType.Int, row.TmpFileId)))
				{
					do
					{
						// The loop ends on the first zero-byte read, and that last pass writes
						// zero bytes.
						readed = inputStream.Read(buffer, 0, buffer.Length);
						stream.Write(buffer, 0, readed);
					}
					while (readed > 0);
					stream.Flush();
				}
				ts.Commit();
				return row.FileUID;
			}
		}

		public static FileInfo CreateFileInfoFromTemporaryFile(Guid FileUID)
		{
			mcmd_TmpMetaFileRow[] rows = mcmd_TmpMetaFileRow.List(FilterElement.EqualElement("FileUID", FileUID));
			// Throws MetaException when no temporary row has this UID, before any transaction
			// starts.
			if(rows.Length == 0)
				throw new MetaException(string.Format("Temporary File with UID = '{0}' not found",FileUID));
			using (TransactionScope ts = DataContext.Current.BeginTransaction())
			{
				// The stored procedure does the move, and the returned FileInfo is keyed by the
				// same UID.
				SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure, "mc_mcmd_TmpMetaFileMove", SqlHelper.SqlParameter("@FileUid", SqlDbType.UniqueIdentifier, FileUID));
				ts.Commit();
				return new FileInfo(FileUID);
			}
		}

		public static void CleanUp()
		{
			// The cutoff is the local time three days back, so a call at noon on the 10th passes
			// noon on the 7th.
			SqlHelper.ExecuteNonQuery(SqlContext.Current, CommandType.StoredProcedure, "mc_mcmd_TmpMetaFileCleanUp", SqlHelper.SqlParameter("@ExpiredDate", SqlDbType.DateTime, DateTime.Now.AddDays(-3)));
		}

		public static void DeleteTemporaryFile(Guid FileUID)
		{
			mcmd_TmpMetaFileRow[] rows = mcmd_TmpMetaFileRow.List(FilterElement.EqualElement("FileUID", FileUID));
			// When no row matches, nothing is deleted and no transaction is opened. Duplicate rows
			// are all deleted in one transaction.
			if(rows.Length > 0)
			{
				using (TransactionScope ts = DataContext.Current.BeginTransaction())
				{
					foreach (mcmd_TmpMetaFileRow row in rows)
					{
						row.Delete();
					}
					ts.Commit();
				}
			}
		}

		public static bool IsTemporary(Guid FileUID)
		{
			mcmd_TmpMetaFileRow[] rows = mcmd_TmpMetaFileRow.List(FilterElement.EqualElement("FileUID", FileUID));
			return !(rows.Length == 0);
		}

		public static string GetFileName(Guid FileUID)
		{
			mcmd_TmpMetaFileRow[] rows = mcmd_TmpMetaFileRow.List(FilterElement.EqualElement("FileUID", FileUID));
			// Exactly one temporary row gives the temporary name. Zero or several rows fall back
			// to the permanent file's FileInfo.
			if (rows.Length == 1)
				return rows[0].FileName;
			else
			{
				FileInfo info = new FileInfo(FileUID);
				return info.Name;
			}
		}

		public static string GetContentType(Guid FileUID)
		{
			mcmd_TmpMetaFileRow[] tempRows = mcmd_TmpMetaFileRow.List(FilterElement.EqualElement("FileUID", FileUID));
			if (tempRows.Length == 1)
			{
				string retVal = null;
				// For "report.pdf" the extension is "pdf", and rows whose Extension is "pdf" or
				// empty are fetched. A name with no extension matches only the empty-Extension
				// rows.
				string ex = Path.GetExtension(tempRows[0].FileName);
				ex = ex.TrimStart('.');
				mcmd_MetaFileContentTypeRow[] cts = mcmd_MetaFileContentTypeRow.List(new OrBlockFilterElement(FilterElement.EqualElement("Extension", ex), FilterElement.EqualElement("Extension", String.Empty)));
				foreach (mcmd_MetaFileContentTypeRow ct in cts)
				{
					// The first row's value is kept only until a non-empty content type appears,
					// so the last non-empty value in list order wins. If no row matches, null is
					// returned.
					if (retVal == null || ct.ContentTypeString != string.Empty)
						retVal = ct.ContentTypeString;
				}
				return retVal;
			}
			else
			{
				FileInfo info = new FileInfo(FileUID);
				return info.ContentType;
			}
		}

		public static Stream OpenRead(Guid FileUID)
		{
			mcmd_TmpMetaFileRow[] tempRows = mcmd_TmpMetaFileRow.List(FilterElement.EqualElement("FileUID", FileUID));
			// Reads the temporary Body when exactly one temporary row exists, and otherwise the
			// permanent table's Body, both keyed by FileUID.
			if (tempRows.Length == 1)
				return new SqlBlobStream("mcmd_TmpMetaFile", "Body", SqlBlobAccess.Read, SqlHelper.SqlParameter("@FileUID", SqlDbType.UniqueIdentifier, FileUID));
			else
				return new SqlBlobStream("mcmd_MetaFile", "Body", SqlBlobAccess.Read, SqlHelper.SqlParameter("@FileUID", SqlDbType.UniqueIdentifier, FileUID));
		}
	}
}
