/*
 * Builds a flat JSON list describing a company's design-file tree, plus fixed setting entries,
 * icon files and selected node source files, for a client that rebuilds the tree from each entry's
 * dotted parent key. A configured "path" value yields a root name and the folder holding
 * config.txt, whose webDirectory value locates the design and icons folders on disk. Each disk
 * entry gets a path rewritten to start at a virtual root ("site", "webDirectory" or
 * "nodeDirectory"), a dotted parent key, a name, a type code and a write time. The list is then
 * optionally filtered, paged and serialized into the ReturnWrap.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.IO;
using CyvaVel.WcfCommon.DTO;

namespace zentevio
{
    public partial class dataop
    {
        #region 获取文件列表
        /// <summary>
        /// Reads optional paging and pathType from a JSON queryString argument. It scans the file
        /// system synchronously and catches no exceptions, so a missing folder or config.txt fails
        /// the whole call.
        /// </summary>
        public static ReturnWrap myfiles(GETDATA gd)
        {
            ReturnWrap retWrap = new ReturnWrap();
            // Defaults apply when no queryString is passed: first page, 3000 entries, pathType 0.
            int? pageIndex = 1;//当前页
            int? pageSize = 3000;//分页大小
            int? pathType = 0;//路径类型
            //设置页码
            if (gd.argsDic.ContainsKey("queryString"))
            {
                dynamic query = JsonConvert.DeserializeObject(gd.argsDic["queryString"] as string);
                // A property missing from the JSON reads as null through dynamic, and the cast
                // keeps it null; the next three lines then restore the defaults.
                pageIndex = (int?)query.pageIndex;
                pageSize = (int?)query.pageSize;
                pathType = (int?)query.pathType;
                pageIndex = pageIndex.HasValue ? pageIndex : 1;
                pageSize = pageSize.HasValue ? pageSize : 3000;
                pathType = pathType.HasValue ? pathType : 0;

            }
            // The configured path must end in a backslash. For example "C:\sites\demo\" gives
            // rootName "demo" and configFilePath "C:\sites\". Without the trailing backslash both
            // matches are empty, and config.txt is looked up with no folder prefix.
            string path = gd.configurations.FirstOrDefault(x => x.configuration_key == "path").configuration_value;
            string rootName = Regex.Match(path, @"[^\\]+(?=\\$)").Value;
            string configFilePath = Regex.Match(path, @"^.+\\(?=[^\\]+\\$)").Value;
            var webDirectory = "";
            var configJson = "";
            using (StreamReader sr = new StreamReader(osPath(configFilePath + "config.txt"), Encoding.UTF8))
            {
                configJson = sr.ReadToEnd();
            }
            // config.txt must be JSON with a webDirectory string, which is joined directly to
            // rootName, so it needs its own trailing separator.
            dynamic mvcConfig = JsonConvert.DeserializeObject(configJson);
            webDirectory = (string)mvcConfig.webDirectory;

            // Design files for a tenant live under webDirectory + rootName + \web\design\ +
            // companyId.
            string designPath = webDirectory + rootName + "\\web\\design\\" + gd.companyId + "\\";

            // 获取目录下的所有文件（递归查找所有文件）
            string[] fileNames = System.IO.Directory.GetFiles(osPath(designPath), "*.*", System.IO.SearchOption.AllDirectories).Select(winPath).ToArray();
            // 获取目录下的所有子目录（递归查找所有目录）
            string[] directoryNames = Directory.GetDirectories(osPath(designPath), "*.*", System.IO.SearchOption.AllDirectories).Select(winPath).ToArray();


            // 创建模板（path=文件路径，key2=.格式的路径，name=文件名/目录名，key4=类型，key5=修改时间）
            var template = new[] {
                new { path = "", key2 = "", name = "", key4 = 0,key5 = System.DateTime.Now}
            };
            // 创建空列表
            var list = template.ToList();
            list.RemoveAt(0);

            // Root node for the design tree. Entries under it use "site" as their parent key. The
            // fixed 2000-01-01 date marks synthetic entries that do not come from disk.
            list.Add(new
            {
                path = "site",  //文件路径
                key2 = "site",  //格式化
                name = "site",   //名字
                key4 = 1,  //类型（0=文件，1=目录）
                key5 = System.DateTime.Parse("2000-01-01"),
            });
            // For files, key2 is the parent folder's dotted path. With companyId 42,
            // "...\design\42\css\a.css" becomes path "site\css\a.css", and formatPath "site.css."
            // is trimmed to "site.css".
            foreach (var item in fileNames)
            {
                DateTime modifyTime = System.IO.File.GetLastWriteTime(osPath(item));

                // The lazy match cuts at the first "\42\" segment, so an earlier folder named like
                // the companyId would shift the result.
                var relativePath = System.Text.RegularExpressions.Regex.Replace(item, @"^.*?\\" + gd.companyId + @"\\", @"site\");
                var formatPath = System.Text.RegularExpressions.Regex.Replace(relativePath, @"[^\\]+$", "").Replace(@"\", ".");
                var name = Regex.Match(item, @"[^\\]+$").Value;
                list.Add(
                    new
                    {
                        path = relativePath,  //文件路径
                        key2 = System.Text.RegularExpressions.Regex.Replace(formatPath, @"\.$", ""),  //格式化
                        name = name,   //名字
                        key4 = 1,  //类型（0=文件，1=目录）
                        key5 = modifyTime,
                    }
                );

            }
            // For directories, key2 is the directory's own dotted path, not its parent's.
            // "...\design\42\css" gives path "site\css" and key2 "site.css".
            foreach (var item in directoryNames)
            {
                DateTime modifyTime = System.IO.File.GetLastWriteTime(osPath(item));

                var relativePath = System.Text.RegularExpressions.Regex.Replace(item, @"^.*?\\" + gd.companyId + @"\\", @"site\");
                var formatPath = relativePath.Replace(@"\", ".");
                var name = Regex.Match(relativePath, @"[^\\]+$").Value;
                list.Add(
                    new
                    {
                        path = relativePath,  //文件路径
                        key2 = System.Text.RegularExpressions.Regex.Replace(formatPath, @"\.$", ""),  //格式化
                        name = name,   //名字
                        key4 = 1,  //类型（0=文件，1=目录）
                        key5 = modifyTime,
                    }
                );

            }


            // Fixed nodes for webDirectory, web and icons, forming the parents that the icon
            // entries and fixed files below refer to.
            list.Add(
                    new
                    {
                        path = "webDirectory",  //文件路径
                        key2 = "webDirectory",  //格式化
                        name = "webDirectory",   //名字
                        key4 = 2,  //类型（0=文件，1=目录, 2=设置目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );

            list.Add(
                    new
                    {
                        path = "webDirectory" + "\\" + "web",  //文件路径
                        key2 = "webDirectory" + "." + "web",  //格式化
                        name = "web",   //名字
                        key4 = 2,  //类型（0=文件，1=目录, 2=设置目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );
            list.Add(
                    new
                    {
                        path = "webDirectory" + "\\" + "web" + "\\" + "icons",  //文件路径
                        key2 = "webDirectory" + "." + "web" + "." + "icons",  //格式化
                        name = "icons",   //名字
                        key4 = 2,  //类型（0=文件，1=目录，2=设置目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );

            // Icons are shared per rootName, not per company.
            string iconsPath = webDirectory + rootName + "\\web\\icons\\";
            string[] iconFileNames = System.IO.Directory.GetFiles(osPath(iconsPath), "*.*", System.IO.SearchOption.AllDirectories).Select(winPath).ToArray();

            foreach (var item in iconFileNames)
            {
                DateTime modifyTime = System.IO.File.GetLastWriteTime(osPath(item));

                // The prefix up to the first \web\icons\ becomes "webDirectory\web\icons\". A file
                // "...\web\icons\sub\x.png" then gets key2 "webDirectory.web.icons.sub".
                var relativePath = System.Text.RegularExpressions.Regex.Replace(item, @"^.*?\\web\\icons\\", @"webDirectory\web\icons\");
                var formatPath = System.Text.RegularExpressions.Regex.Replace(relativePath, @"[^\\]+$", "").Replace(@"\", ".");
                var name = Regex.Match(item, @"[^\\]+$").Value;
                list.Add(
                    new
                    {
                        path = relativePath,  //文件路径
                        key2 = System.Text.RegularExpressions.Regex.Replace(formatPath, @"\.$", ""),  //格式化
                        name = name,   //名字
                        key4 = 3,  //类型（0=文件，1=目录,2=设置目录）
                        key5 = modifyTime,
                    }
                );

            }

            // Unlike the others, index.html hangs directly under the "webDirectory" node, so its
            // key2 is just "webDirectory".
            list.Add(
                    new
                    {
                        path = "index.html",  //文件路径
                        key2 = "webDirectory",  //格式化
                        name = "index.html",   //名字
                        key4 = 2,  //类型（0=文件，1=目录，2=设置目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );
            list.Add(
                    new
                    {
                        path = "webDirectory" + "\\" + "web" + "\\" + "cooConfig.js",  //文件路径
                        key2 = "webDirectory" + "." + "web",  //格式化
                        name = "cooConfig.js",   //名字
                        key4 = 2,  //类型（0=文件，1=目录，2=设置目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );
            list.Add(
                    new
                    {
                        path = "webDirectory" + "\\" + "web" + "\\" + "download.png",  //文件路径
                        key2 = "webDirectory" + "." + "web",  //格式化
                        name = "download.png",   //名字
                        key4 = 2,  //类型（0=文件，1=目录，2=设置目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );
            list.Add(
                    new
                    {
                        path = "webDirectory" + "\\" + "web" + "\\" + "login_bg.jpg",  //文件路径
                        key2 = "webDirectory" + "." + "web",  //格式化
                        name = "login_bg.jpg",   //名字
                        key4 = 2,  //类型（0=文件，1=目录，2=设置目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );
            list.Add(
                    new
                    {
                        path = "webDirectory" + "\\" + "web" + "\\" + "custom.js",  //文件路径
                        key2 = "webDirectory" + "." + "web",  //格式化
                        name = "custom.js",   //名字
                        key4 = 2,  //类型（0=文件，1=目录，2=设置目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );
            // The nodeDirectory and src nodes are always added, even when no nodePath is
            // configured and no child entries follow.
            list.Add(
                    new
                    {
                        path = "nodeDirectory",  //文件路径
                        key2 = "nodeDirectory",  //格式化
                        name = "nodeDirectory",   //名字
                        key4 = 3,  //类型（0=文件，1=目录, 2=设置目录 ,3=接口目录）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );
            list.Add(
                    new
                    {
                        path = "nodeDirectory" + "\\" + "src",  //文件路径
                        key2 = "nodeDirectory" + "." + "src",  //格式化
                        name = "src",   //名字
                        key4 = 3,  //类型（0=文件，1=目录, 2=设置目录，,3=接口目录 ）
                        key5 = System.DateTime.Parse("2000-01-01"),
                    }
                );

            var nodePath = "";
            // The node source scan is optional and runs only when a "nodePath" configuration entry
            // exists.
            var nodePathQuery = gd.configurations.FirstOrDefault(x => x.configuration_key == "nodePath");
            if (nodePathQuery != null)
            {
                nodePath = nodePathQuery.configuration_value;
                string[] nodeFileNames = System.IO.Directory.GetFiles(osPath(nodePath), "*.*", System.IO.SearchOption.AllDirectories).Select(winPath).ToArray();
                // 获取目录下的所有子目录（递归查找所有目录）
                string[] nodeDirectoryNames = Directory.GetDirectories(osPath(nodePath), "*.*", System.IO.SearchOption.AllDirectories).Select(winPath).ToArray();

                // The filter keeps paths containing a config, images or pages segment, or the text
                // config.json, ignoring case. It is tested against the full absolute path, so such
                // a segment above nodePath would admit every entry.
                var regex = new Regex(@"\\config(\\|$)|\\images(\\|$)|\\pages(\\|$)|config\.json", RegexOptions.IgnoreCase);
                foreach (var item in nodeFileNames)
                {
                    if (regex.IsMatch(item))
                    {
                        DateTime modifyTime = System.IO.File.GetLastWriteTime(osPath(item));

                        // Everything up to the first \src\ is replaced. Matching entries therefore
                        // must have a src folder in their path, or they keep their absolute path.
                        var relativePath = System.Text.RegularExpressions.Regex.Replace(item, @"^.*?\\src\\", @"nodeDirectory\src\");
                        var formatPath = System.Text.RegularExpressions.Regex.Replace(relativePath, @"[^\\]+$", "").Replace(@"\", ".");
                        var name = Regex.Match(item, @"[^\\]+$").Value;
                        list.Add(
                            new
                            {
                                path = relativePath,  //文件路径
                                key2 = System.Text.RegularExpressions.Regex.Replace(formatPath, @"\.$", ""),  //格式化
                                name = name,   //名字
                                key4 = 3,  //类型（0=文件，1=目录,）
                                key5 = modifyTime,
                            }
                        );
                    }
                }
                foreach (var item in nodeDirectoryNames)
                {
                    if (regex.IsMatch(item))
                    {
                        // Directories are filtered by the same regex. A directory's key2 is its
                        // own dotted path, as in the design-tree loop.
                        DateTime modifyTime = System.IO.File.GetLastWriteTime(osPath(item));

                        var relativePath = System.Text.RegularExpressions.Regex.Replace(item, @"^.*?\\src\\", @"nodeDirectory\src\");
                        var formatPath = relativePath.Replace(@"\", ".");
                        var name = Regex.Match(relativePath, @"[^\\]+$").Value;
                        list.Add(
                            new
                            {
                                path = relativePath,  //文件路径
                                key2 = System.Text.RegularExpressions.Regex.Replace(formatPath, @"\.$", ""),  //格式化
                                name = name,   //名字
                                key4 = 3,  //类型（0=文件，1=目录）
                                key5 = modifyTime,
                            }
                        );
                    }
                }


            }
            // pathType 3 keeps only entries under nodeDirectory\src\pages whose name contains a
            // dot, which is used here as a sign of a file name.
            if (pathType == 3)
            {
                list = list.Where(x => x.path.Contains(@"nodeDirectory\src\pages") && x.name.Contains(".")).ToList();
            }
            // The count is taken after filtering but before paging, so it gives the full total
            // across pages.
            var count = list.Count();
            // With pageIndex 2 and pageSize 3000, entries 3000–5999 are returned. A pageIndex of 0
            // gives a negative Skip, which LINQ treats as zero.
            list = list.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList();

            // Every other pathType returns the page as a bare JSON array with no total.
            var data = JsonConvert.SerializeObject(list);
            if (pathType == 3)
            {
                // For pathType 3 the payload instead serializes the page together with the total
                // count.
                var result = new gq<dynamic, int>(list, count);
                data = JsonConvert.SerializeObject(result);
            }
            retWrap.data = data;
            retWrap.message = "自定格式";
            // "000000" is set on every path that reaches here.
            retWrap.returnCode = "000000";
            return retWrap;
        }
        #endregion
    }
}
