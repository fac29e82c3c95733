/*
 * Saves uploaded content and records it. The DTO overload derives the file name from AttachNo and
 * the extension. It writes the bytes through the string overload under Upload/{TableName}, then
 * inserts a SysAttachFile row with a matching web path. The string overload decodes base64,
 * accepting a data-URL header, and writes the file under the data folder, creating its directory.
 * A null variant does nothing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using WeOnlineApp.BaseInfo;

namespace WeOnlineApp.CommonManager.AttachFiles
{
    /// <summary>An uploaded file: its row's columns and its content in base64 (FileInfo).</summary>
    public class AttachFileCreateDto
    {
        public string AttachNo { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string SourceKey { get; set; }
        public string FileTitle { get; set; }
        public string FileName { get; set; }
        public string FileExt { get; set; }
        public string FileType { get; set; }
        public string FileInfo { get; set; }
    }

    public interface IAttachFileManager
    {
        /// <summary>Stores the file as Upload/{TableName}/{AttachNo}.{ext} under the data folder and adds its SysAttachFile row.</summary>
        Task FileUpload(AttachFileCreateDto input);

        /// <summary>Stores base64 content as {path}/{fileName}.{ext} under the data folder.</summary>
        Task FileUpload(string fileInfo, string path, string fileName, string ext);
    }

    public class AttachFileManager : DomainService, IAttachFileManager
    {
        private readonly IRepository<SysAttachFile> _attachRepository;

        public AttachFileManager(IRepository<SysAttachFile> attachRepository)
        {
            _attachRepository = attachRepository;
        }

        public async Task FileUpload(AttachFileCreateDto input)
        {
            // Leading dots are removed, so ".png" and "png" both give the same name; with AttachNo
            // A1 that name is A1.png.
            var ext = input.FileExt?.TrimStart('.');
            var name = input.AttachNo + (string.IsNullOrEmpty(ext) ? "" : "." + ext);
            // The file is written before the row is inserted, so if the write fails, no row is
            // added.
            await FileUpload(input.FileInfo, Path.Combine("Upload", input.TableName ?? ""), input.AttachNo, ext);
            // FileExt is stored as given, dot included, while FilePath uses the normalized name,
            // e.g. /Upload/{TableName}/A1.png.
            await _attachRepository.InsertAsync(new SysAttachFile
            {
                AttachNo = input.AttachNo,
                TableName = input.TableName,
                ColumnName = input.ColumnName,
                SourceKey = input.SourceKey,
                FileTitle = input.FileTitle,
                FileName = input.FileName ?? name,
                FilePath = $"/Upload/{input.TableName}/{name}",
                FileExt = input.FileExt,
                FileType = input.FileType
            });
        }

        public async Task FileUpload(string fileInfo, string path, string fileName, string ext)
        {
            // a data URL ("data:image/png;base64,....") carries the content after the comma
            var content = Convert.FromBase64String(fileInfo.Substring(fileInfo.IndexOf(',') + 1));
            // Leading slashes are trimmed so Path.Combine doesn't treat the path as rooted and
            // drop the data folder; DataFolder.Combine also creates the directory.
            var file = DataFolder.Combine(path.TrimStart('/', '\\'), fileName + (string.IsNullOrEmpty(ext) ? "" : "." + ext));
            // Without a comma, IndexOf gives -1 and the whole string is decoded, so plain base64
            // works too; bad base64 throws before anything is written.
            await File.WriteAllBytesAsync(file, content);
        }
    }

    public class NullAttachFileManager : IAttachFileManager
    {
        public static NullAttachFileManager Instance { get; } = new NullAttachFileManager();

        public Task FileUpload(AttachFileCreateDto input) => Task.CompletedTask;

        public Task FileUpload(string fileInfo, string path, string fileName, string ext) => Task.CompletedTask;
    }
}
