/*
 * Updates a company's site files on disk. parseTemplate and createfile both find the web directory
 * from config.txt in the folder above the configured path. parseTemplate writes the current
 * template content into the marked include regions of each page and saves each page back.
 * createfile maps a tree path posted by the client to a folder on disk and creates a file or
 * folder there, but only if it resolves inside its base folder, which isUnderDirectory checks.
 * saveConfig merges posted values into the configObj object inside web\cooConfig.js, and when a
 * version is posted it also rewrites the numeric query strings in web\index.html.
 */
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace zentevio
{
    public partial class dataop
    {
        public static ReturnWrap parseTemplate(GETDATA gd)
        {
            var retWrap = new ReturnWrap();
            var path = gd.configurations.FirstOrDefault(x => x.configuration_key == "path").configuration_value;
            // folder is the last segment before the trailing backslash, and middlePath is
            // everything above it, so for "D:\apps\shop\" these are "shop" and "D:\apps\".
            var folder = Regex.Match(path, @"[^\\]+(?=\\$)").Value;
            var middlePath = Regex.Match(path, @"^.+\\(?=[^\\]+\\$)").Value;
            var mvcConfigInfo = "";
            var webDirectory = "";

            using (StreamReader sr = new StreamReader(osPath(middlePath + "config.txt"), Encoding.UTF8)) {
                mvcConfigInfo = sr.ReadToEnd();
            }

            dynamic mvcConfig = JsonConvert.DeserializeObject(mvcConfigInfo);
            webDirectory = (string)mvcConfig.webDirectory;
            var sitePath = webDirectory + folder + @"\web\design\" + gd.companyId + @"\";
            string[] filenames = Directory.GetFiles(osPath(sitePath), "*.*", SearchOption.AllDirectories).Select(winPath).ToArray();
            string[] pathnames = Directory.GetDirectories(osPath(sitePath), "*.*", SearchOption.AllDirectories).Select(winPath).ToArray();

            List<string> files = filenames.ToList();
            // The site root index.html is processed along with the design pages, but its includes
            // are still resolved against the design folder.
            files.Add(webDirectory + folder + @"\index.html");

            foreach (string filename in files) {
                // Anything under a \tpl\ folder counts as a template and is never rewritten
                // itself. Only pages ending in .html, in any case, are processed.
                if (!filename.Contains(@"\tpl\") && filename.ToLower().EndsWith(".html")) {
                    // master page
                    string masterPage = string.Empty;
                    using (StreamReader sr = new StreamReader(osPath(filename), Encoding.UTF8)) {
                        masterPage = sr.ReadToEnd();
                    }

                    List<string> templateRelativePath = new List<string>();

                    // Include markers are HTML comments whose text, of up to 255 non-hyphen
                    // characters, is followed by any character and "html".
                    MatchCollection includes = Regex.Matches(masterPage, @"<!--\s*?([^-]{0,255}.html)\s*?-->", RegexOptions.IgnoreCase);
                    foreach (Match m in includes) {
                        templateRelativePath.Add(m.Groups[1].Value);
                    }

                    // Duplicates are removed, so each template is read and substituted once per
                    // page even when its markers appear several times.
                    templateRelativePath = templateRelativePath.Distinct().ToList();

                    // A page with no markers is skipped and is not written back, so its file time
                    // stays unchanged.
                    if (templateRelativePath.Count == 0) {
                        continue;
                    }

                    // Each include is written as a pair of identical markers. Everything between a
                    // marker and the next identical one is replaced by the template content, and
                    // the markers are kept, so running this again refreshes the region instead of
                    // nesting it. A marker without a partner is left as it is.
                    foreach (var includePath in templateRelativePath) {
                        var templateContent = string.Empty;
                        using (StreamReader sr = new StreamReader(osPath(sitePath + includePath), Encoding.UTF8)) {
                            templateContent = sr.ReadToEnd();
                        }

                        // replace
                        masterPage = Regex.Replace(masterPage, @"<!--\s*?" + includePath + @"\s*?-->[\s\S]*?<!--\s*?" + includePath + @"\s*?-->", new MatchEvaluator(m => "<!-- " + includePath + " -->" + templateContent + "<!-- " + includePath + " -->"));
                    }

                    // The page is overwritten in full, and Encoding.UTF8 makes StreamWriter write
                    // a byte order mark at the start.
                    using (StreamWriter sw = new StreamWriter(osPath(filename), false, Encoding.UTF8)) {
                        sw.Write(masterPage);
                    }
                }
            }

            // The reply reports done no matter how many pages changed.
            retWrap.data = JsonConvert.SerializeObject(new { Key = "done!", Value = "000000" });
            retWrap.message = "自定格式";
            retWrap.returnCode = "000000";
            return retWrap;
        }

        public static ReturnWrap createfile(GETDATA gd)
        {
            var retWrap = new ReturnWrap();
            var path = gd.configurations.FirstOrDefault(x => x.configuration_key == "path").configuration_value;
            var folder = Regex.Match(path, @"[^\\]+(?=\\$)").Value;
            var middlePath = Regex.Match(path, @"^.+\\(?=[^\\]+\\$)").Value;
            var mvcConfigInfo = "";
            var webDirectory = "";

            using (StreamReader sr = new StreamReader(osPath(middlePath + "config.txt"), Encoding.UTF8)) {
                mvcConfigInfo = sr.ReadToEnd();
            }

            dynamic mvcConfig = JsonConvert.DeserializeObject(mvcConfigInfo);
            webDirectory = (string)mvcConfig.webDirectory;
            var sitePath = webDirectory + folder + @"\web\design\" + gd.companyId + @"\";

            var pathName = string.Empty;
            var fileName = string.Empty;
            var nodeDirectory = string.Empty;
            var baseDirectory = string.Empty;

            var nodeLocation = gd.configurations.FirstOrDefault(x => x.configuration_key == "nodePath");
            if (nodeLocation != null) {
                nodeDirectory = nodeLocation.configuration_value;
            }

            if (gd.argsDic.ContainsKey("queryString")) {
                dynamic query = JsonConvert.DeserializeObject(gd.argsDic["queryString"].ToString());
                pathName = (string)query.path;
                var pathType = (int?)query.pathType;
                fileName = (string)query.name;
                // pathType 1 targets the design tree, and the path must be a folder with no dot.
                // Removing the leading "site" turns "site\css" into sitePath + "css".
                if (pathType == 1 && !pathName.Contains(".")) {
                    pathName = Regex.Replace(pathName, @"^site[\\]*", "");
                    pathName = sitePath + pathName;
                    baseDirectory = sitePath;
                } else if (pathType == 3 && !pathName.Contains(".") && !string.IsNullOrWhiteSpace(nodeDirectory)) {
                    pathName = Regex.Replace(pathName, @"^nodeDirectory\\src[\\]*", "");
                    pathName = nodeDirectory + pathName;
                    baseDirectory = nodeDirectory;
                } else {
                    // Any other type, or a path containing a dot, leaves pathName empty, and then
                    // nothing is created.
                    pathName = "";
                }
            }

            // The full target, path plus name, is resolved before the check, so a name such as
            // "..\x" that leads outside the base folder clears pathName.
            if (!string.IsNullOrWhiteSpace(pathName) && !isUnderDirectory(baseDirectory, pathName + "\\" + fileName)) {
                pathName = "";
            }

            // This is the default success result. It changes to code 000003 if the target already
            // exists.
            var createResult = tool.retWrap("已创建", "000000");
            if (!string.IsNullOrWhiteSpace(pathName)) {
                // 创建文件
                if (fileName.Contains(".")) {
                    // A name containing a dot becomes an empty file. The stream returned by
                    // File.Create is disposed at once so the file is not left open.
                    string filePath = pathName + "\\" + fileName;
                    if (!File.Exists(osPath(filePath))) {
                        File.Create(osPath(filePath)).Dispose();
                    } else {
                        createResult = tool.retWrap("已存在", "000003");
                    }
                }
                // 创建目录
                else {
                    string directoryPath = pathName + "\\" + fileName;
                    if (!Directory.Exists(osPath(directoryPath))) {
                        Directory.CreateDirectory(osPath(directoryPath));
                    } else {
                        createResult = tool.retWrap("已存在", "000003");
                    }
                }

                // Data is set only when a target was accepted. Otherwise the wrapper is returned
                // without data or a return code.
                retWrap.data = JsonConvert.SerializeObject(createResult);
            }

            return retWrap;
        }

        /// <summary>
        /// Both paths are made absolute, stripped of trailing separators and given one separator,
        /// so a base of "D:\site" does not contain "D:\site2\x". Case is ignored in the comparison.
        /// </summary>
        private static bool isUnderDirectory(string baseDir, string target)
        {
            var root = Path.GetFullPath(osPath(baseDir)).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(osPath(target)).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public static ReturnWrap saveConfig(GETDATA gd)
        {
            var retWrap = new ReturnWrap();

            var serverPath = gd.getConfig("serverPath");
            // serverPath is joined directly to "web\cooConfig.js", so it must end with a
            // separator.
            var cooConfigPath = serverPath + @"web\cooConfig.js";
            var fileContent = string.Empty;
            using (StreamReader sr = new StreamReader(osPath(cooConfigPath))) {
                fileContent = sr.ReadToEnd();
            }

            var pairList = new List<ComboBoxPairs>();

            // Each posted property becomes a pair whose value is its string form. A posted nested
            // object becomes its JSON text.
            JObject query = (JObject)JsonConvert.DeserializeObject(gd.argsDic["queryString"].ToString());
            foreach (JProperty prop in query.Properties()) {
                pairList.Add(new ComboBoxPairs(prop.Name, prop.Value.ToString()));
            }

            // 找config部分
            var regex = new System.Text.RegularExpressions.Regex(@"(?<=configObj""\s*?:\s*?)\{(?>[^\{\}]+|\{(?<Open>)|\}(?<-Open>))*(?(Open)(?!))\}", RegexOptions.IgnoreCase);
            // The balancing-group pattern takes the brace-balanced object after configObj", a
            // colon and any whitespace, nested braces included. It must be valid JSON for the cast
            // to JObject to work.
            var configStr = regex.Match(fileContent).Value;
            var configObj = (JObject)JsonConvert.DeserializeObject(configStr);
            // 看是否需要修改主页文件的版本号
            bool modifyIndex = false;
            string version = string.Empty;
            // Primitive top-level values are updated in place. Any other value is treated as an
            // object and searched one level down, so a posted key that appears in several nested
            // objects sets all of them.
            foreach (var kv in configObj.Properties()) {
                Type kvType = kv.Value.GetType();
                if (kvType.ToString() == "Newtonsoft.Json.Linq.JValue") {
                    if (pairList.Any(x => x._Key == kv.Name)) {
                        var posted = pairList.FirstOrDefault(x => x._Key == kv.Name);
                        // bool类型
                        if (Regex.IsMatch(posted._Value.ToLower(), "^(true|false)$")) {
                            kv.Value = Convert.ToBoolean(posted._Value);
                        } else if (posted._Key == "version") {
                            modifyIndex = true;
                            version = posted._Value;
                            kv.Value = posted._Value;
                        } else if (Regex.IsMatch(posted._Value, @"^\d{1,18}$")) {
                            kv.Value = Convert.ToInt64(posted._Value);
                        } else {
                            kv.Value = posted._Value;
                        }
                    }
                }
                // 配置
                else {
                    // Any non-primitive value must be a JObject for this cast.
                    var nestedConfig = (JObject)kv.Value;
                    foreach (var innerKv in nestedConfig.Properties()) {
                        if (pairList.Any(x => x._Key == innerKv.Name)) {
                            var posted = pairList.FirstOrDefault(x => x._Key == innerKv.Name);
                            // bool类型
                            if (Regex.IsMatch(posted._Value.ToLower(), "^(true|false)$")) {
                                innerKv.Value = Convert.ToBoolean(posted._Value);
                            } else if (Regex.IsMatch(posted._Value, @"^\d{1,18}$")) {
                                innerKv.Value = Convert.ToInt64(posted._Value);
                            } else {
                                innerKv.Value = posted._Value;
                            }
                        }
                    }
                }
            }
            // 更新主文件index.html内版本
            var serverIndexPath = serverPath + @"\web\index.html";
            if (modifyIndex) {
                var serverIndexContent = string.Empty;
                using (StreamReader sr = new StreamReader(osPath(serverIndexPath), Encoding.UTF8)) {
                    serverIndexContent = sr.ReadToEnd();
                }
                // Every "?" followed by digits is replaced, so "app.js?1001" becomes "app.js?"
                // plus the new version.
                serverIndexContent = Regex.Replace(serverIndexContent, @"\?\d+", @"?" + version);
                using (StreamWriter sw = new StreamWriter(osPath(serverIndexPath), false, Encoding.UTF8)) {
                    sw.Write(serverIndexContent);
                }
            }

            // The merged object is serialized with JObject.ToString and written back in place of
            // the old object text. The rest of cooConfig.js is kept as it was.
            fileContent = Regex.Replace(fileContent, @"(?<=configObj""\s*?:\s*?)\{(?>[^\{\}]+|\{(?<Open>)|\}(?<-Open>))*(?(Open)(?!))\}", new MatchEvaluator(m => configObj.ToString()));

            using (StreamWriter sw = new StreamWriter(osPath(cooConfigPath), false, Encoding.UTF8)) {
                sw.Write(fileContent);
            }

            retWrap.data = JsonConvert.SerializeObject(new { result = "ok" });

            return retWrap;
        }
    }
}
