/*
 * Builds a grouped item DataTable by unpacking a positional argument array and passing it to
 * ListCooItemGroup with a row cap.
 */
using CyvaVel.WcfCommon.DTO;
using System.Data;
using System.Collections.Generic;

namespace zentevio
{
    public partial class dataop
    {
        /// <summary>
        /// Needs at least nine entries in args, or indexing throws; an entry of the wrong type
        /// becomes null through the as casts instead.
        /// </summary>
        public static DataTable AnalyticGroup(object[] args)
        {
            var xkey = args[1] as string; //仓库编号 
            var views = args[2] as List<CooPageDTO>; //页面内容
            var items = args[3] as List<CooItemPatternDTO>; //项目定义
            var pages = args[4] as List<CooPageElementDTO>; //页面控件
            var joins = args[5] as List<CooViewJoinDTO>; //连接关系
            var cfgs = args[6] as List<CooConfigurationDTO>; //配置服务
            var cur = args[7] as cUser; //用户信息
            var mod = args[8] as string; //String模版内容
            // Passes items ahead of views, the reverse of their order in args.
            return ListCooItemGroup(xkey, items, views, pages, joins, cfgs, cur, 100);//取前100行数据
        }
    }

}
