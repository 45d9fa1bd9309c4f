using ACL.ES;
using BC.Message.Attachment.File.Command;
using BC.Message.Attachment.File.Event;

namespace BC.Message.Attachment.File
{
	/// <summary>An uploaded file that e-mails carry or PDF templates print on: <see cref="Name"/> lists it, <see cref="FileName"/> names it in the e-mail.</summary>
	public record AttachmentFileInfo(string Name, string FileName);

	/// <summary>An attachment; <see cref="RelativeFilePath"/> is its file in <see cref="AttachmentFile.AttachmentsFolder"/>.</summary>
	public record AttachmentFileEntry(AggregateID<AttachmentFile> AttachmentFileID, AttachmentFileInfo Info, string FileType, string RelativeFilePath);

	/// <summary>
	/// An uploaded attachment file. The bytes are written to <see cref="AttachmentsFolder"/> when the upload is accepted,
	/// each upload under a file name of its own, so that the events name the file that was in force.
	/// </summary>
	public class AttachmentFile : Aggregate
	{
		/// <summary>The folder of the uploaded files (the program sets it next to the store).</summary>
		public static string AttachmentsFolder { get; set; } = Path.Combine(StoreHelper.DataFolder, "attachments");

		/// <summary>
		/// This state is rebuilt from the events. Uploads counts the files written so far, which
		/// gives the number in the next file name.
		/// </summary>
		bool Exists;
		bool IsRemoved;
		int Uploads;

		IEnumerable<IAggregateMessage> Handle(CreateAttachmentFile c)
		{
			// The checks come before Save because Save writes the file while the command is
			// handled. The write happens only when the returned sequence is enumerated up to that
			// point.
			Check(!Exists, Tr.AttachmentFileExists);
			Validate(c.Info);
			Check(c.Bytes is { Length: > 0 }, Tr.AttachmentFileEmpty);
			// The first upload is number 1, matching Uploads = 1 in On(AttachmentFileCreated).
			yield return new AttachmentFileCreated(c.ID, c.Info, FileTypeOf(c.FileType), Save(c.ID, 1, c.FileType, c.Bytes));
		}

		IEnumerable<IAggregateMessage> Handle(ChangeAttachmentFileInfo c)
		{
			Check(Exists && !IsRemoved, Tr.AttachmentFileUnknown);
			Validate(c.Info);
			yield return new AttachmentFileInfoChanged(c.ID, c.Info);
		}

		IEnumerable<IAggregateMessage> Handle(ChangeAttachmentFile c)
		{
			Check(Exists && !IsRemoved, Tr.AttachmentFileUnknown);
			Check(c.Bytes is { Length: > 0 }, Tr.AttachmentFileEmpty);
			// Each upload gets a new name, so the paths in earlier events still name their own
			// files. For example, after a create and one change, Uploads is 2 and this writes
			// "<id>_3.pdf".
			yield return new AttachmentFileChanged(c.ID, FileTypeOf(c.FileType), Save(c.ID, Uploads + 1, c.FileType, c.Bytes));
		}

		IEnumerable<IAggregateMessage> Handle(RemoveAttachmentFile c)
		{
			Check(Exists && !IsRemoved, Tr.AttachmentFileUnknown);
			// Removing writes no file and deletes none.
			yield return new AttachmentFileRemoved(c.ID, c.Reason);
		}

		static void Validate(AttachmentFileInfo info)
		{
			// A null info fails here, as does a name that is empty or only white space.
			Check(info != null && !string.IsNullOrWhiteSpace(info.Name), Tr.NameMissing);
			Check(!string.IsNullOrWhiteSpace(info.FileName), Tr.FileNameMissing);
		}

		/// <summary>The file type as the templates compare it: the extension without dot, in lower case ("pdf").</summary>
		static string FileTypeOf(string? fileType) => (Path.GetFileName(fileType) ?? "").TrimStart('.').ToLowerInvariant();

		/// <summary>Writes the upload and gives its path relative to <see cref="AttachmentsFolder"/>.</summary>
		static string Save(AggregateID<AttachmentFile> id, int upload, string? fileType, byte[] bytes)
		{
			// For ID 7, upload 1 and type ".PDF" the name is "7_1.pdf". An empty type gives "7_1"
			// with no dot.
			var relativePath = $"{id.ID}_{upload}" + (string.IsNullOrEmpty(FileTypeOf(fileType)) ? "" : "." + FileTypeOf(fileType));
			// This does nothing when the folder exists, and it creates the folder on the first
			// upload.
			Directory.CreateDirectory(AttachmentsFolder);
			System.IO.File.WriteAllBytes(Path.Combine(AttachmentsFolder, relativePath), bytes);
			return relativePath;
		}

		void On(AttachmentFileCreated e) => (Exists, Uploads) = (true, 1);
		void On(AttachmentFileChanged e) => Uploads++;
		void On(AttachmentFileRemoved e) => IsRemoved = true;
	}

	/// <summary>The attachments not removed, by id.</summary>
	public class AttachmentFileProjection : EntryProjection<AttachmentFileProjection, AttachmentFile, AttachmentFileEntry>
	{
		/// <summary>The content of the attachment's current file; null for none or a missing file.</summary>
		public byte[]? GetBytes(AggregateID<AttachmentFile> id)
		{
			// An unknown or removed attachment has no entry and gives null.
			if (this[id] is not { } entry) return null;
			var path = Path.Combine(AttachmentFile.AttachmentsFolder, entry.RelativeFilePath);
			return System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
		}

		void On(AttachmentFileCreated e) => Entries[e.ID] = new(e.ID, e.Info, e.FileType, e.RelativeFilePath);
		void On(AttachmentFileInfoChanged e) => Update(e.ID, entry => entry with { Info = e.Info });
		void On(AttachmentFileChanged e) => Update(e.ID, entry => entry with { FileType = e.FileType, RelativeFilePath = e.RelativeFilePath });
		void On(AttachmentFileRemoved e) => Entries.Remove(e.ID);
	}
}

namespace BC.Message.Attachment.File.Command
{
	public record CreateAttachmentFile(AggregateID<AttachmentFile> ID, AttachmentFileInfo Info, string FileType, byte[] Bytes) : AggregateCommand<AttachmentFile>(ID);
	public record ChangeAttachmentFileInfo(AggregateID<AttachmentFile> ID, AttachmentFileInfo Info) : AggregateCommand<AttachmentFile>(ID);
	public record ChangeAttachmentFile(AggregateID<AttachmentFile> ID, string FileType, byte[] Bytes) : AggregateCommand<AttachmentFile>(ID);
	public record RemoveAttachmentFile(AggregateID<AttachmentFile> ID, string Reason) : AggregateCommand<AttachmentFile>(ID);
}

namespace BC.Message.Attachment.File.Event
{
	public record AttachmentFileCreated(AggregateID<AttachmentFile> ID, AttachmentFileInfo Info, string FileType, string RelativeFilePath) : AggregateEvent<AttachmentFile>(ID);
	public record AttachmentFileInfoChanged(AggregateID<AttachmentFile> ID, AttachmentFileInfo Info) : AggregateEvent<AttachmentFile>(ID);
	public record AttachmentFileChanged(AggregateID<AttachmentFile> ID, string FileType, string RelativeFilePath) : AggregateEvent<AttachmentFile>(ID);
	public record AttachmentFileRemoved(AggregateID<AttachmentFile> ID, string Reason) : AggregateEvent<AttachmentFile>(ID);
}
