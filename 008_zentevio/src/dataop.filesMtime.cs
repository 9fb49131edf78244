/*
 * Adds timing fields to a JSON list of file entries taken from the "queryString" argument and
 * returns the whole list, serialized, in ReturnWrap.data. The id of the first non-directory entry
 * picks the branch. For "backend" ids, page ids are parsed from ".linq" names and matched against
 * CooPageEvent rows by page id and event type. For "nodeDirectory" ids, each id is mapped under
 * the configured nodePath and compared with the file's last write time on disk. IsWithinNodeBase
 * limits that disk lookup to paths that resolve under the base directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Data;
using CyvaVel.WcfCommon.DTO;

namespace zentevio
{
    public partial class dataop
    {




        #region 

		public static ReturnWrap filesMtime(GETDATA gd)
        {
            // Without a "queryString" argument the caller gets message "not set" and data "[]".
            ReturnWrap retWrap = new ReturnWrap();
            retWrap.message = "not set";
            retWrap.data = "[]";

            if (gd.argsDic.ContainsKey("queryString"))
            {
                string path = gd.configurations.FirstOrDefault(x => x.configuration_key == "path").configuration_value;
                
                List<dynamic> list = JsonConvert.DeserializeObject<List<dynamic>>(gd.argsDic["queryString"].ToString());

                // The entries in files are the same objects held in list, so the fields set on
                // them later appear when list is serialized.
                List<dynamic> files = list.Where(x => !((bool?)x.isDirectory).Value).ToList();

                if(files.Count == 0)
                {
                    retWrap.data = JsonConvert.SerializeObject(list);
                    return retWrap;
                }

                // Only the first file's id picks the branch. An id containing both markers runs
                // both branches, and the second branch writes data again.
                var firstId = ((string)files[0].id);

                //backend目录
                if (firstId.Contains("backend")) {

                    // Seeding "0" keeps the IN list non-empty, giving "pageId in (0)", when no
                    // file name yields a page id.
                    List<string> pageIds = new List<string>{ "0"};

                    foreach (var item in files)
                    {
                        // For example, "backend\12r.linq" and "backend\12.linq" both give "12". A
                        // name without a match gives an empty group, so it is skipped.
                        string pageId = Regex.Match((string)item.id,@"(\d+)r?\.linq", RegexOptions.IgnoreCase).Groups[1].Value;
                        if (!String.IsNullOrWhiteSpace(pageId)) pageIds.Add(pageId);
                    }
                    // A single query loads the events for every page at once.
                    DataTable eventRows = GetDataTable(String.Format("select * from CooPageEvent  where pageId in ({0}) ", string.Join(",",pageIds)), gd);

                    var events = eventRows.AsEnumerable().Select(c => new
                    {
                        id = c.Field<int?>("ID"),
                        pageId = c.Field<int?>("pageId"),
                        eventType = c.Field<int?>("eventType"),
                        t = c.Field<DateTime?>("t")
                    }).ToList();

                    foreach (var item in files)
                    {
                        string pageId = Regex.Match((string)item.id,@"(\d+)r?\.linq", RegexOptions.IgnoreCase).Groups[1].Value;
                        int? fileEventType = (int?)item.eventType;
                       DateTime? mtime = (DateTime?)item.mtime;


                       if (!String.IsNullOrWhiteSpace(pageId))
                        {
                            // An event matches on both page id and event type. If several rows
                            // match, the first in table order is used.
                            var pageEvent = events.FirstOrDefault(o => o.pageId.ToString() == pageId && o.eventType == fileEventType);
                            if(pageEvent != null)
                            {
                                item.eventId = pageEvent.id;

                                item.mtime2 = pageEvent.t;


                                //当前文件时间与最后更新时间是否大约一秒
                                TimeSpan? gap = mtime - pageEvent.t;
                                // Without both times there is no gap.
                                if (gap.HasValue)
                                {
                                    // Integer division truncates toward zero, so a gap of 2.9 s
                                    // gives 2 and -1.5 s gives -1. Any result of at most one
                                    // second either way is then stored as 0.
                                    long seconds = gap.Value.Ticks / TimeSpan.TicksPerSecond;
                                    if (Math.Abs(seconds) <= 1) seconds = 0;
                                    item.ts = seconds;
                                }
                            }

                        }
                    }
                    retWrap.data = JsonConvert.SerializeObject(list);
                }
                
                
                //nodeDirectory目录
                if (firstId.Contains("nodeDirectory")) {

                    string nodePath = gd.configurations.FirstOrDefault(x => x.configuration_key == "nodePath").configuration_value;

                    foreach (var item in files)
                    {
                        string filePath = (string)item.id;

                        // Drops everything up to and including "nodeDirectory\". The remaining
                        // relative path is joined to nodePath with its last "src\" removed.
                        filePath = Regex.Replace(filePath, "^.+nodeDirectory\\\\", "");
                        // For example, nodePath "D:\app\src\" becomes "D:\app\", and id
                        // "x\nodeDirectory\lib\a.js" becomes "D:\app\lib\a.js". A nodePath without
                        // a trailing "src\" is left unchanged.
                        string nodeBase = Regex.Replace(nodePath, @"(?<=\\)src\\$", "");
                        filePath = nodeBase + filePath;

                        DateTime? mtime = (DateTime?)item.mtime;
                        // Files that fail the base check or do not exist keep their entry with no
                        // mtime2 or ts.
                        if (IsWithinNodeBase(nodeBase, filePath) && File.Exists(osPath(filePath))) {
                            DateTime mtime2 = File.GetLastWriteTime(osPath(filePath));
                            item.mtime2 = mtime2;

                                //当前文件时间与最后更新时间是否大约一秒
                                TimeSpan? gap = mtime - mtime2;
                                // A positive ts means the entry's mtime is later than the file on
                                // disk. The same one-second rounding as the backend branch
                                // applies.
                                long seconds = gap.Value.Ticks / TimeSpan.TicksPerSecond;
                                if (Math.Abs(seconds) <= 1) seconds = 0;
                                item.ts = seconds;
                        }

                    }

                    retWrap.data = JsonConvert.SerializeObject(list);
                }



            }
            return retWrap;
        }

        /// <summary>
        /// Resolves both paths to full form and accepts the file when its path starts with the
        /// root, ignoring case.
        /// </summary>
        private static bool IsWithinNodeBase(string baseDir, string fileName)
        {
            try
            {
                // An empty base falls back to the current directory plus a trailing separator.
                string root = baseDir.Length == 0
                    ? Directory.GetCurrentDirectory().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar
                    : Path.GetFullPath(osPath(baseDir));
                string target = Path.GetFullPath(osPath(fileName));
                return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any failure while resolving a path counts as outside the base, so that file is
                // skipped.
                return false;
            }
        }

		#endregion

    }
}
