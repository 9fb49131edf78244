/*
 * Saves and loads text files for a site, with requests passed in as a JSON "queryString" argument.
 * savefile and fileinfo both read the "path" configuration and the config.txt beside that folder
 * to find the web directory. They then pick a base folder from pathType: 1 for the company design
 * folder, 2 for the site folder, 3 for the node folder. IsUnderFolder checks that the resolved
 * file lies inside that base. Only .js, .txt, .html, .css and .json files are written or read.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
namespace zentevio
{
    public partial class dataop
    {
        
    

        //保存文件内容
        public static ReturnWrap savefile(GETDATA gd)
        {
            // If the path is rejected or the extension is not allowed, nothing is written and data
            // on the returned wrapper is left unset.
            var retWrap = new ReturnWrap();

            // A configuration with key "path" is required; FirstOrDefault returns null without it,
            // and reading configuration_value then throws.
            var webpath = gd.configurations.FirstOrDefault(x => x.configuration_key == "path").configuration_value;
            // For webpath "D:\apps\site1\", folder becomes "site1" and middlePath becomes
            // "D:\apps\". Both need the trailing backslash, or the matches come out empty.
            var folder = Regex.Match(webpath, @"[^\\]+(?=\\$)").Value; 
            var middlePath= Regex.Match(webpath, @"^.+\\(?=[^\\]+\\$)").Value;

            var mvcConfigInfo = string.Empty;
            using (var reader = new StreamReader(osPath(middlePath + "config.txt"), Encoding.UTF8))
                mvcConfigInfo = reader.ReadToEnd();
            dynamic jsonMvcConfig = JsonConvert.DeserializeObject(mvcConfigInfo);
            // middlePath is used only to find config.txt; after this it holds the webDirectory
            // value from that file, and every later path is built from it.
            middlePath= (string)jsonMvcConfig.webDirectory;

            var sitePath = middlePath + folder + @"\web\design\" + gd.companyId + @"\";
            var content = string.Empty;
            var fullPath = string.Empty;
            string baseDir = null;
            var nodePath = string.Empty;
            // nodePath stays empty when the configuration is absent, and the pathType 3 branch is
            // then skipped.
            var nodePathConfig = gd.configurations.FirstOrDefault(x => x.configuration_key == "nodePath");
            if (nodePathConfig != null)
            {
                nodePath = nodePathConfig.configuration_value;
            }
            if (gd.argsDic.ContainsKey("queryString"))
            {
                dynamic json = JsonConvert.DeserializeObject(gd.argsDic["queryString"].ToString());
                fullPath = (string)json.path;
                var pathType = (int?)json.pathType;
                content = (string)json.data;
                // Any other pathType, or pathType 3 with no nodePath, leaves baseDir null, so the
                // check below clears the path.
                if (pathType == 1)
                {
                    // "site\a.js" becomes "a.js" and is joined onto sitePath. The * also strips
                    // "site" when no separator follows it.
                    fullPath = Regex.Replace(fullPath, @"^site[\\]*", "");
                    baseDir = sitePath;
                    fullPath = sitePath + fullPath;
                }
                else if (pathType == 2)
                {
                    fullPath = Regex.Replace(fullPath, @"^webDirectory[\\]*", "");
                    baseDir = middlePath + folder + @"\";
                    fullPath = middlePath + folder + @"\" + fullPath;
                }
                else if (pathType == 3 && !string.IsNullOrWhiteSpace(nodePath))
                {
                    fullPath = Regex.Replace(fullPath, @"^nodeDirectory[\\]*", "");
                    // Writes go to the folder above src, while reads (fileinfo) go into nodePath
                    // itself after removing a leading "nodeDirectory\src".
                    baseDir = Regex.Replace(nodePath, @"(?<=\\)src\\$", "");
                    // For nodePath "D:\node\app\src\" the base is "D:\node\app\", so
                    // "nodeDirectory\src\x.js" resolves to "D:\node\app\src\x.js".
                    fullPath = Regex.Replace(nodePath, @"(?<=\\)src\\$", "")  + fullPath;
                }
            }
            // Clearing fullPath here blocks both the write and the extension match below, so ".."
            // segments that climb out of the base leave nothing saved.
            if (baseDir == null || !IsUnderFolder(baseDir, fullPath))
            {
                fullPath = string.Empty;
            }
 
            
            // The suffix test is case-sensitive, so "A.JS" is not saved.
            if (!string.IsNullOrWhiteSpace(fullPath)&&
                (fullPath.EndsWith(".js") || 
                fullPath.EndsWith(".txt") || 
                fullPath.EndsWith(".html") || 
                fullPath.EndsWith(".css") ||
                   fullPath.EndsWith(".json")))
            {


                // append is false, so an existing file is overwritten in full. The target
                // directory must already exist.
                using (var writer = new StreamWriter(osPath(fullPath), false, Encoding.UTF8))
                {
                    writer.Write(content);
                }
                if (fullPath.ToLower().EndsWith("cooconfig.js"))
                {
                    //------开始
                    var coCfgVersion = Regex.Match(content, @"version['""\s]{0,10}:['""\s]{0,10}(\d+)").Groups[1].Value;
                    // For content "version: 12", coCfgVersion is "12". With no match it is empty,
                    // and each "?digits" then becomes a bare "?".
                    string webIndexPath = middlePath + folder + @"\web\index.html";
                    string cooCfgIndexContent = string.Empty;
                    using (StreamReader reader = new StreamReader(osPath(webIndexPath), Encoding.UTF8))
                        cooCfgIndexContent = reader.ReadToEnd();
                    cooCfgIndexContent = Regex.Replace(cooCfgIndexContent, @"\?\d+", "?" + coCfgVersion);
                    using (var writer = new StreamWriter(osPath(webIndexPath), false, Encoding.UTF8))
                    {
                        writer.Write(cooCfgIndexContent);
                    }
                    //------结束
                }


            

                // The success payload is only set on this path, after every write above has
                // finished.
                var saveResult = tool.retWrap("已保存", "000000");
                retWrap.data = JsonConvert.SerializeObject(saveResult);
            }

            return retWrap;
        }

        //获取文件内容
        public static ReturnWrap fileinfo(GETDATA gd)
        {
            var retWrap = new ReturnWrap();
            
            // fileinfo resolves the path the same way as savefile, but returns the text instead of
            // writing it.
            var webpath = gd.configurations.FirstOrDefault(x => x.configuration_key == "path").configuration_value;
            var folder = Regex.Match(webpath, @"[^\\]+(?=\\$)").Value; 
            var middlePath= Regex.Match(webpath, @"^.+\\(?=[^\\]+\\$)").Value;

             var mvcConfigInfo = string.Empty;
            using (var reader = new StreamReader(osPath(middlePath + "config.txt"), Encoding.UTF8))
                mvcConfigInfo = reader.ReadToEnd();
            dynamic jsonMvcConfig = JsonConvert.DeserializeObject(mvcConfigInfo);
            middlePath= (string)jsonMvcConfig.webDirectory;

            var sitePath = middlePath + folder + @"\web\design\" + gd.companyId + @"\";

            var fullPath = string.Empty;
            string baseDir = null;
            var nodePath = string.Empty;
            var nodePathConfig= gd.configurations.FirstOrDefault(x => x.configuration_key == "nodePath");
            if (nodePathConfig!=null){
                nodePath=  nodePathConfig.configuration_value;
            }
            //按pathType定位site、webDirectory、nodeDirectory
            if (gd.argsDic.ContainsKey("queryString"))
            {
                dynamic json = JsonConvert.DeserializeObject(gd.argsDic["queryString"].ToString());
                fullPath = (string)json.path;

                var pathType = (int?)json.pathType;
                if (pathType == 1)
                {
                    // Here the prefix is removed only when at least one separator follows "site".
                    fullPath = Regex.Replace(fullPath, @"^site[\\]+", "");
                    baseDir = sitePath;
                    fullPath = sitePath + fullPath;

                }
                else if (pathType == 2)
                {
                    fullPath = Regex.Replace(fullPath, @"^webDirectory[\\]+", "");
                    baseDir = middlePath + folder + @"\";
                    fullPath = middlePath + folder + @"\" + fullPath;
 
                }
                else if (pathType == 3 && !string.IsNullOrWhiteSpace(nodePath))
                {
 
                    // The base is nodePath itself, so "nodeDirectory\src\x.js" is read from
                    // nodePath + "x.js".
                    fullPath = Regex.Replace(fullPath, @"^nodeDirectory\\src[\\]*", "");
                    baseDir = nodePath;
                    fullPath = nodePath + fullPath;
 
                }
            }
            if (baseDir == null || !IsUnderFolder(baseDir, fullPath))
            {
                fullPath = string.Empty;
            }





            var content = string.Empty;
            // A rejected path or a disallowed extension skips the read. The response still carries
            // filecontent as an empty string.
            if (fullPath.EndsWith(".js") 
                || fullPath.EndsWith(".txt")  
                || fullPath.EndsWith(".html")  
                || fullPath.EndsWith(".css")
                 || fullPath.EndsWith(".json"))
            {
 
                using (var reader = new StreamReader(osPath(fullPath), Encoding.UTF8))
                    content = reader.ReadToEnd();
            }

            retWrap.data= JsonConvert.SerializeObject(new { filecontent= content });
            
            return retWrap;
        }

        /// <summary>
        /// Returns true when path, once fully resolved, starts with baseDir resolved as a folder.
        /// The comparison ignores case.
        /// </summary>
        private static bool IsUnderFolder(string baseDir, string path)
        {
            // An empty baseDir falls back to "." so that GetFullPath gets a usable argument.
            var baseFull = Path.GetFullPath(osPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir));
            // The trailing separator stops "D:\apps\site1" from matching a path inside
            // "D:\apps\site10\".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            var target = Path.GetFullPath(osPath(path));
            return target.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

    }
}
