/*
 * Small holders the zentevio code builds: en (a log entry of updateCreateItem), al (a child row of
 * EntireSubList), wTuple (parent, category, level of chainJoins' join walk), gq (a page of rows
 * with its total count, as JSON).
 */
namespace zentevio
{
    public class en<T1, T2, T3>
    {
        public T1 types;
        public T2 item;
        public T3 dt;
        public en(T1 types, T2 item, T3 dt)
        {
            this.types = types;
            this.item = item;
            this.dt = dt;
        }
    }

    public class al<T1, T2, T3, T4>
    {
        public T1 ID;
        public T2 server_identity;
        public T3 astatus;
        public T4 bstatus;
        public al(T1 id, T2 server_identity, T3 astatus, T4 bstatus)
        {
            this.ID = id;
            this.server_identity = server_identity;
            this.astatus = astatus;
            this.bstatus = bstatus;
        }
    }

    public class wTuple
    {
        public int? id1;
        public int? id2;
        public int? id3;
        public wTuple(int? id1, int? id2, int? id3)
        {
            this.id1 = id1;
            this.id2 = id2;
            this.id3 = id3;
        }
    }

    public class gq<T1, T2>
    {
        public T1 rows;
        public T2 total;
        public gq(T1 rows, T2 total)
        {
            this.rows = rows;
            this.total = total;
        }
    }
}
