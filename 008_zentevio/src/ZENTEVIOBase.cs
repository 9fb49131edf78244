/*
 * Builds shared context from an argument array. The constructor takes a Dictionary<string, object>
 * from the array and copies its known keys into public fields: page selection, event and trigger
 * ids, search conditions, user and a flattened combo-box map. It then loads item patterns and view
 * joins through CacheManager unless told not to. Last, it reads the database connection, company
 * id and file server from the "configurations" list. GetKey and iDebug use the stored dictionary
 * and the dev flag afterwards.
 */
namespace zentevio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyvaVel.WcfCommon.DTO;

    public class ZENTEVIOBase
    {
        #region vars
        protected string db_conn = null;
        public string fileServer = null;
        public int? companyId = null;
        public List<CooConfigurationDTO> configurations = null;
        public Dictionary<string, object> argsDic = null;
        public int? eventId = null;
        public int? triggerId = null;
        public List<SearchCondition> lsc = null;
        public List<ListItemValuePair> list = null;
        public List<CooItemPatternDTO> pats = null;
        public List<CooViewJoinDTO> viewJoins = null;
        public cUser user = null;
        public Dictionary<string, string> lscStr = null;
        public CooPageDTO page = null;
        /// <summary>
        /// Logs only while dev is true; dev starts false and the constructor never sets it, so
        /// callers must turn it on afterwards.
        /// </summary>
        protected void iDebug(object s)
        {
            if (dev)
            {
                tool.LOG(s);
            }
        }
        protected void iDebug(string name, object s)
        {
            if (dev)
            {
                tool.LOG(name);
                tool.LOG(s);
            }
        }
        /// <summary>
        /// A missing key gives an empty string, not null, so callers cannot tell "absent" from a
        /// stored empty string. This requires a dictionary among the constructor arguments;
        /// otherwise argsDic is null and the lookup throws.
        /// </summary>
        public object GetKey(string key)
        {
            if (!argsDic.ContainsKey(key))
            {
                return string.Empty;
            }
            return argsDic[key];
        }
        #endregion
        public bool? zentevioCrossProcessInit = true;//自已执行初始化
        public bool dev = false;
        /// <summary>
        /// Only an element whose runtime type is exactly Dictionary&lt;string, object&gt; matches,
        /// so derived dictionary types are ignored. If several match, each later one replaces
        /// argsDic and overwrites whatever keys it carries. Every element must be non-null, because
        /// GetType is called on each one.
        /// </summary>
        public ZENTEVIOBase(object[] args)
        {
            foreach (object arg in args)
            {
                if (arg.GetType() == typeof(Dictionary<string, object>))
                {
                    argsDic = arg as Dictionary<string, object>;

                    //配置参数预加载
                    if (argsDic.ContainsKey("configurations"))
                    {
                        configurations = argsDic["configurations"] as List<CooConfigurationDTO>;
                    }

                    /*
                     * 核心点：避免数据重复查询，从外部传入，降低cache消耗
                     */
                    if (argsDic.ContainsKey("zentevioCrossProcessInit"))
                    {
                        zentevioCrossProcessInit = argsDic["zentevioCrossProcessInit"] as bool?;
                    }

                    //传入page
                    if (argsDic.ContainsKey("pages"))
                    {
                        List<CooPageDTO> pages = argsDic["pages"] as List<CooPageDTO>;
                        /*---搜索结果 检视方式 通过pageId获取page值---*/
                        if (argsDic.ContainsKey("pageId"))
                        {
                            int? pageId = argsDic["pageId"] as int?;
                            // page is set only when both "pages" and "pageId" are present. For
                            // example, pageId 5 picks the first page whose ID is 5. A null pageId
                            // or no matching page leaves page null.
                            page = pages.FirstOrDefault(x => x.ID == pageId.GetValueOrDefault() && pageId != null);
                        }
                    }

                    /*---履历编辑页面重建--*/
                    if (argsDic.ContainsKey("eventId"))
                    {
                        eventId = argsDic["eventId"] as int?;
                    }

                    /*---履歴を起動する３方式　triggerId---*/
                    if (argsDic.ContainsKey("triggerId"))
                    {
                        triggerId = argsDic["triggerId"] as int?;
                    }

                    /*---内部临时传参数list--*/
                    if (argsDic.ContainsKey("list"))
                    {
                        list = argsDic["list"] as List<ListItemValuePair>;
                    }

                    /*--履历编辑页面重建、搜索结果检视方式 lsc--*/
                    if (argsDic.ContainsKey("lsc"))
                    {
                        lsc = argsDic["lsc"] as List<SearchCondition>;
                    }
                    if (argsDic.ContainsKey("user"))
                    {
                        user = argsDic["user"] as cUser;
                    }

                    /*--下拉框联动--*/
                    if (argsDic.ContainsKey("lscStr"))
                    {
                        var lscStrJson = argsDic["lscStr"] as string;
                        // "lscStr" holds JSON for a list of key/value pairs. Every "__" is removed
                        // from each key, so "__city__" becomes "city". When two keys collapse to
                        // the same text, the first pair wins and later ones are dropped.
                        var lscPairs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ComboBoxPairs>>(lscStrJson);
                        lscStr = new Dictionary<string, string>();
                        foreach (var pair in lscPairs)
                        {
                            if (!lscStr.ContainsKey(pair._Key.Replace("__", "")))
                            {
                                lscStr.Add(pair._Key.Replace("__", ""), pair._Value);
                            }
                        }
                    }
                }
            }
            // The default is true, so patterns and joins load unless "zentevioCrossProcessInit" was
            // passed as false; a non-bool value becomes null and also skips the load.
            if (zentevioCrossProcessInit == true)
            {
                // The cache is built from whatever configurations held after the argument scan,
                // which is null if the key was missing.
                CacheManager cache = new CacheManager(this.configurations);
                this.pats = cache.allpattern();
                this.viewJoins = cache.alljoin();
            }

            // Throws when "configurations" was absent or not a List<CooConfigurationDTO>, because
            // configurations is then null.
            var dbConnSetting = configurations.FirstOrDefault(x => x.configuration_key == "db_conn");
            var companyIdSetting = configurations.FirstOrDefault(x => x.configuration_key == "companyId");
            var fileServerSetting = configurations.FirstOrDefault(x => x.configuration_key == "fileServer");
            if (dbConnSetting != null)
            {
                this.db_conn = dbConnSetting.configuration_value;
            }
            if (companyIdSetting != null)
            {
                // A numeric string such as "12" gives 12 and a null value gives 0. Non-numeric
                // text throws FormatException, and the rest of the constructor does not run.
                this.companyId = Convert.ToInt32(companyIdSetting.configuration_value);
            }
            if (fileServerSetting != null)
            {
                this.fileServer = fileServerSetting.configuration_value;
            }
        }
    }
}
