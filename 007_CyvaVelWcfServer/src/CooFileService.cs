/*
 * Stores, serves and deletes company files on disk, and keeps their database rows and the
 * company's size total in step. Virtual paths are stored with backslashes and resolved to disk by
 * fsPath. Reads look up the company's row first and then load the whole file into memory through
 * open. Uploads write the file through save before adding the row, and deletes remove the maps,
 * the row and the file. Methods that use ctx call changeDatabase(ctx) first, and addSize changes
 * only the tracked Company, so the caller's SaveChanges persists the new total together with the
 * file rows.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceModel;
using CyvaVel.Data.Mapping;
using CyvaVel.WcfCommon;
using MIDALOR.COM.SQLWrap;

namespace CyvaVel.WcfServer
{
    /// <summary>
    /// Files and print templates of the caller's company, kept under appSettings "FileFolder"
    /// (relative to the program's folder unless rooted): attachments at companyId\yyyyMMdd\guid.ext
    /// (the Attachment's FilePath, as AttachmentImporter writes it), templates at
    /// companyId\template\filename. Company.totalSize holds the bytes the company's files take.
    /// </summary>
    public class CooFileService : BaseService, ICooFileService
    {
        private static string fsPath(string virtualPath)
        {
            string root = ConfigurationManager.AppSettings["FileFolder"] ?? "files";
            // Stored paths use '\', which is swapped for the local separator, so
            // "7\template\a.docx" resolves to files/7/template/a.docx under the program folder on
            // any platform.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root, virtualPath.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Writes the body beside the stored file first, so a failed upload leaves that file as it was.
        /// </summary>
        private static int save(Stream body, string virtualPath)
        {
            // The temporary ".part" file sits in the same folder as the target, so the final
            // Replace or Move stays within one folder.
            string path = fsPath(virtualPath), part = path + ".part";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            try
            {
                int size;
                using (var file = File.Create(part))
                {
                    body.CopyTo(file);
                    size = (int)file.Length;
                }
                // An existing file is swapped for the new content with File.Replace; otherwise the
                // part file is moved into place. In both cases the part file no longer exists
                // afterwards.
                if (File.Exists(path)) File.Replace(part, path, null); else File.Move(part, path);
                return size;
            }
            finally
            {
                // After success the part file is already gone and File.Delete on a missing file
                // does nothing. After a failure it removes the partial upload.
                File.Delete(part);
            }
        }

        private void addSize(int bytes)
        {
            // The change stays on the tracked entity until the caller saves. Negative bytes lower
            // the total. First throws if the company row is missing.
            var company = ctx.Companies.First(x => x.ID == companyId);
            company.totalSize = (company.totalSize ?? 0) + bytes;
        }

        private static Stream open(string virtualPath)
        {
            // A null path, meaning no matching row, and a missing file raise the same fault.
            if (virtualPath == null || !File.Exists(fsPath(virtualPath))) throw new FaultException("文件不存在");
            // Read whole: Mono does not dispose a returned stream after the reply, which would keep the file open.
            return new MemoryStream(File.ReadAllBytes(fsPath(virtualPath)));
        }

        public Stream GetFile(string virtualPath)
        {
            changeDatabase(ctx);
            // The file is served only when a row with that path belongs to the caller's company,
            // and the path that is opened is the one from that row.
            var att = ctx.Attachments.FirstOrDefault(x => x.FilePath == virtualPath && x.companyId == companyId);
            return open(att == null ? null : att.FilePath);
        }

        public FileUploadMessageReturn PutFile(FileUploadMessage msg)
        {
            changeDatabase(ctx);
            // The extension keeps its dot ("a.pdf" gives ".pdf"). GetFileName drops any folders in
            // the client's name.
            string ext = Path.GetExtension(msg.fileName);
            var att = new Attachment
            {
                Filename = Path.GetFileName(msg.fileName),
                Ext = ext,
                att_identity = Guid.NewGuid(),
                UserId = Guser,
                UploadDate = DateTime.Now,
                t = DateTime.Now,
                companyId = companyId,
                itemId = msg.itemId > 0 ? (int?)msg.itemId : null
            };
            // Company 7, a new Guid g and ".pdf" give "7\<today as yyyyMMdd>\g.pdf". The Guid
            // makes each stored name unique.
            att.FilePath = companyId + "\\" + DateTime.Now.ToString("yyyyMMdd") + "\\" + att.att_identity + ext;
            // The file is written before the row is added, so if save throws, nothing is added to
            // ctx.
            att.ContentSize = save(msg.fileStream, att.FilePath);
            ctx.Attachments.Add(att);
            addSize(att.ContentSize.Value);
            ctx.SaveChanges();
            // The ID is read after SaveChanges, which fills it in.
            return new FileUploadMessageReturn { ID = att.ID, virtualPath = att.FilePath };
        }

        /// <summary>
        /// Sums the files under the company's folder into Company.totalSize.
        /// </summary>
        public void calculateFileSize(int companyId)
        {
            // Uses the companyId parameter, not the caller's, along with that company's connection
            // string. Attachments and templates are both counted, and a missing folder counts as
            // 0.
            var dir = new DirectoryInfo(fsPath(companyId.ToString()));
            long size = dir.Exists ? dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length) : 0;
            DataProvider.ExecuteSql("update [dbo].[Company] set totalSize=@size where ID=@companyId", ServerCore.SCS.databaseString(companyId),
                new SqlParameter("@size", (float)size), new SqlParameter("@companyId", companyId));
        }

        public void DeleteFile(string virtualPath)
        {
            changeDatabase(ctx);
            // Removes every row with that path for the company, each with its maps in all
            // categories. If no row matches, SaveChanges has nothing to do.
            foreach (var att in ctx.Attachments.Where(x => x.FilePath == virtualPath && x.companyId == companyId).ToList())
            {
                remove(att, ctx.AttachmentMaps.Where(x => x.attachmentId == att.ID).ToList());
            }
            ctx.SaveChanges();
        }

        /// <summary>
        /// Removes the attachment with its maps in category cateid, and its file.
        /// </summary>
        public void DeleteFileByID(int id, int cateid)
        {
            changeDatabase(ctx);
            var att = ctx.Attachments.FirstOrDefault(x => x.ID == id && x.companyId == companyId);
            if (att == null) throw new FaultException("文件不存在");
            // Only the maps in category cateid are removed together with the attachment.
            remove(att, ctx.AttachmentMaps.Where(x => x.attachmentId == id && x.categoryId == cateid).ToList());
            ctx.SaveChanges();
        }

        private void remove(Attachment att, System.Collections.Generic.List<AttachmentMap> maps)
        {
            // The row removals take effect at the caller's SaveChanges, but the file is deleted at
            // once. The size is lowered only when the file was there to delete.
            ctx.AttachmentMaps.RemoveRange(maps);
            ctx.Attachments.Remove(att);
            if (File.Exists(fsPath(att.FilePath)))
            {
                File.Delete(fsPath(att.FilePath));
                addSize(-(att.ContentSize ?? 0));
            }
        }

        public void updateTemplateCacheTime()
        {
            // Template uploads do not bump the "Template" cache time themselves; this separate
            // call does.
            ServerCore.Service.common.updateCacheTime("Template", companyId);
        }

        public Stream GetTemplateFile(string virtualPath)
        {
            changeDatabase(ctx);
            string prefix = companyId + "\\template\\";
            // The path must start with the caller's "companyId\template\": "7\template\a.docx"
            // gives "a.docx". Any other prefix gives a null name.
            string name = virtualPath != null && virtualPath.StartsWith(prefix) ? virtualPath.Substring(prefix.Length) : null;
            var tpl = ctx.CooTemplateFiles.FirstOrDefault(x => x.filename == name && x.companyId == companyId);
            // The path that is opened is rebuilt from the stored filename.
            return open(tpl == null ? null : prefix + tpl.filename);
        }

        /// <summary>
        /// Stores the template under its name, replacing one of the same name.
        /// </summary>
        public FileUploadMessageReturn PutTemplateFile(FileUploadTemplateMessage msg)
        {
            changeDatabase(ctx);
            string name = Path.GetFileName(msg.fileName);
            // Templates are matched by file name within the company, so uploading the same name
            // again updates that row and overwrites its file.
            var tpl = ctx.CooTemplateFiles.FirstOrDefault(x => x.filename == name && x.companyId == companyId);
            if (tpl == null)
            {
                tpl = ctx.CooTemplateFiles.Add(new CooTemplateFile { filename = name, companyId = companyId, t = DateTime.Now });
            }
            string virtualPath = companyId + "\\template\\" + name;
            // A new template starts at 0, so the total changes by the difference: an old size of
            // 100 and a new one of 150 adds 50.
            int oldSize = tpl.ContentSize ?? 0;
            tpl.ContentSize = save(msg.fileStream, virtualPath);
            tpl.checkSum = msg.checkSum;
            tpl.updateTime = DateTime.Now;
            addSize(tpl.ContentSize.Value - oldSize);
            ctx.SaveChanges();
            return new FileUploadMessageReturn { ID = tpl.ID, virtualPath = virtualPath };
        }
    }
}
