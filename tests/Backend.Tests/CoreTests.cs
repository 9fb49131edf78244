/*
 * Tests the object-copy helpers, the search-filter builder, serialization of a user record that
 * has an event subscriber, and the string and row-type helpers, all in memory with no server. Each
 * test builds its own inputs and checks results through static helpers, so the tests share no
 * data. The filter tests pass a parameter list by ref and check both the filter text and how that
 * list grows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CyvaVel.Core;
using CyvaVel.Data.Mapping;
using CyvaVel.Distributed.CacheDTO;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using Xunit;

// The WCF fixtures share one database stand-in and Mono's hosting: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// CompareDiff moves values between entities, DTOs, cache DTOs and DataTable rows; these tests
    /// fix which values travel and what happens to nulls.
    /// </summary>
    public class CompareDiffTests
    {
        [Fact]
        public void ClassToDtoCopiesSameNamesAndSkipsNavigation()
        {
            var status = new CooStatu { ID = 4, statusName = "open", companyId = 7, categoryId = null };
            // categoryId starts non-null here, so the last assert can tell a copied null from a
            // property the copy left alone.
            var dto = new CooStatusDTO { categoryId = 3 };
            CompareDiff.CopyClassToDTO(status, dto);
            Assert.Equal(4, dto.ID);
            Assert.Equal("open", dto.statusName);
            Assert.Equal(7, dto.companyId);
            Assert.Null(dto.categoryId); // nulls overwrite
        }

        [Fact]
        public void ClassToCacheDtoAndBackUseTheSuffixes()
        {
            var id = Guid.NewGuid();
            // family is null, so the test sees how a null Guid crosses into the string-based cache
            // field and back again.
            var user = new cUser { UserName = "alice", UserId = id, departmentId = 5, IsApproved = true, family = null };
            var cache = new UserCacheDTO();
            CompareDiff.CopyClassToCacheDTO(user, cache);
            // The cache DTO holds a Guid as a lower-case string under the _NG suffix, an int under
            // _NI and a bool under _NB.
            Assert.Equal(id.ToString().ToLower(), cache.UserId_NG);
            Assert.Equal(5, cache.departmentId_NI);
            Assert.True(cache.IsApproved_NB);
            Assert.Null(cache.family_NG);

            var back = new cUser();
            // The reverse copy parses the suffixed fields back, so the Guid string must come back
            // equal to the original id.
            CompareDiff.CopyCacheDTOToClass(cache, back);
            Assert.Equal("alice", back.UserName);
            Assert.Equal(id, back.UserId);
            Assert.Equal(5, back.departmentId);
            Assert.Null(back.family);
        }

        [Fact]
        public void NonNullCopyMergesAndCompareSeesTheDifference()
        {
            var a = new CooStatusDTO { ID = 1, statusName = null, stype = 2 };
            var b = new CooStatusDTO { ID = 9, statusName = "kept" };
            // Checked before the merge: a and b differ in ID, statusName and stype, so
            // Compare2Objs must report false.
            Assert.False(CompareDiff.Compare2Objs(a, b));
            // Only non-null values of a go onto b: ID 1 and stype 2 overwrite, while a's null
            // statusName leaves b's "kept" in place.
            CompareDiff.CopyNonNullProperties(a, b);
            Assert.Equal(1, b.ID);
            Assert.Equal("kept", b.statusName);
            Assert.Equal(2, b.stype);
            // Copying between two unrelated types is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => CompareDiff.CopyNonNullProperties(a, new cUser()));
        }

        [Fact]
        public void DataTableRowToDto()
        {
            var t = new DataTable();
            t.Columns.Add("ID", typeof(int));
            t.Columns.Add("statusName", typeof(string));
            // This column has no matching DTO property and must be ignored without an error.
            t.Columns.Add("unknown", typeof(string));
            t.Rows.Add(1, "a", "x");
            t.Rows.Add(2, DBNull.Value, "y");
            var dto = new CooStatusDTO { statusName = "old" };
            // Row index 1 is the second row, so ID becomes 2 and that row's DBNull statusName
            // replaces "old" with null.
            CompareDiff.CopyDataTableToDTO(t, dto, 1);
            Assert.Equal(2, dto.ID);
            Assert.Null(dto.statusName);
        }
    }

    public class BuildFilterTests
    {
        [Fact]
        public void ConditionsBecomeAFilterWithParameters()
        {
            var lsc = new List<SearchCondition>
            {
                new SearchCondition(3, "12", 1, 2, null, 7),    // int ==
                new SearchCondition(4, "  ", 1, 5, null, 7),    // empty string: skipped
                new SearchCondition(5, "abc", 6, 5, null, 7),   // string contains
                new SearchCondition(6, "x", 1, 2, null, 7),     // not an int: skipped
            };
            var ps = new List<object> { "first" };
            // Trace: "first" stays at place 0, 12 parsed as an int goes to 1, the blank and the
            // non-int conditions add nothing, and "abc" goes to 2, giving the three entries
            // checked below.
            var filter = tools.BUILDFILTER(lsc, ref ps);
            // each @n names the value at place n of the caller's list, after what it held and the skipped ones
            Assert.Contains("S7.C3  == @1", filter);
            Assert.DoesNotContain("C4", filter);
            Assert.DoesNotContain("C6", filter);
            Assert.Contains("S7.C5.Contains(@2)", filter);
            Assert.Equal(3, ps.Count);
            Assert.Equal("first", ps[0]);
            Assert.Equal(12, ps[1]);
            Assert.Equal("abc", ps[2]);
        }

        [Fact]
        public void BitAsDigitSysuserListAndNullTests()
        {
            var lsc = new List<SearchCondition>
            {
                new SearchCondition(2, "1", 1, 1, null, 7),      // bit given as 1
                new SearchCondition(3, "4,9", 5, 16, null, 7),   // users by their ID
                new SearchCondition(5, "1", 0, 2, null, 7),      // int is null
                new SearchCondition(6, "1.5", 0, 4, null, 7),    // decimal is null
            };
            var ps = new List<object>();
            // The bit value "1" is stored as the boolean true, the user list 4,9 is written as
            // literal ID comparisons instead of a C3 test, and both null tests ignore their given
            // values and compare with null.
            var filter = tools.BUILDFILTER(lsc, ref ps);
            Assert.Equal(true, ps[0]);
            Assert.Contains("S7.ID == 4", filter);
            Assert.DoesNotContain("C3", filter);
            Assert.Contains("S7.C5  == null", filter);
            Assert.Contains("S7.C6  == null", filter);
        }

        [Fact]
        public void InListIsWrittenInlineAndOrFormsJoinWithOr()
        {
            var lsc = new List<SearchCondition>
            {
                new SearchCondition(3, "3,5", 5, 2, null, 7),
                new SearchCondition(8, "2", 11, 3, null, 7),
            };
            var ps = new List<object>();
            // The comma list gives one literal equality per value, and the second condition is
            // joined with || and gets a parameter placeholder.
            var filter = tools.BUILDFILTER(lsc, ref ps);
            Assert.Contains("S7.C3 == 3", filter);
            Assert.Contains("S7.C3 == 5", filter);
            Assert.Contains("|| S7.C8  == @1", filter);
        }
    }

    public class UserRecordTests
    {
        /// <summary>
        /// Screen is not marked serializable, so BinaryFormatter would throw if the PropertyChanged
        /// delegate, which points at a Screen, were part of the serialized graph.
        /// </summary>
        class Screen { public void Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e) { } }

        [Fact]
        public void RecordWithASubscriberSerializesWithoutIt()
        {
            var user = new UserViewDTO2 { UserName = "ann" };
            user.PropertyChanged += new Screen().Changed;
            // The clone succeeds only if the record keeps its event subscribers out of
            // serialization, and the user name must survive the round trip.
            var copy = (UserViewDTO2)Clone(user);
            Assert.Equal("ann", copy.UserName);
        }

        static object Clone(object o)
        {
            // Rewinds to position 0 before reading, since Deserialize reads from the stream's
            // current position.
            var f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (var m = new System.IO.MemoryStream()) { f.Serialize(m, o); m.Position = 0; return f.Deserialize(m); }
        }
    }

    public class CoreHelperTests
    {
        [Fact]
        public void StringChecks()
        {
            Assert.True("12".IsInt());
            Assert.False("1.5".IsInt());
            // Spaces after commas are accepted, but an empty entry between two commas is not.
            Assert.True("1,2, 3".IsSplitInt());
            Assert.False("1,,2".IsSplitInt());
            Assert.True((Guid.NewGuid() + "," + Guid.NewGuid()).IsSplitGuid());
            Assert.False("1".IsSplitGuid());
            // sqlChar doubles a single quote, and MakeIds joins the ids with bare commas.
            Assert.Equal("it''s", "it's".sqlChar());
            Assert.Equal("1,2,3", new List<int> { 1, 2, 3 }.MakeIds());
        }

        [Fact]
        public void TagValuesRoundTrip()
        {
            var raw = "a<b/>c";
            // The protected form must hold neither angle bracket, and unprotecting it must give
            // back the exact input.
            var safe = raw.ProtectSpecChar();
            Assert.DoesNotContain("<", safe);
            Assert.DoesNotContain(">", safe);
            Assert.Equal(raw, safe.UnProtectSpecChar());
        }

        [Fact]
        public void StatisticsExpressionGuard()
        {
            Assert.True(cs.IllegalExpression("sum(a.f0) as total"));
            Assert.False(cs.IllegalExpression("1 as x; drop table CooItem"));
            Assert.False(cs.IllegalExpression("(select 1) as x -- c"));
        }

        [Fact]
        public void RowTypesExistForTheServerToLoad()
        {
            // With throwOnError true the test fails if the type can't be found by its
            // assembly-qualified name; v4 exists and v5 doesn't, so the properties stop at v4.
            var t = Type.GetType("CyvaVel.Core.StupidDynamic_5,CyvaVel.Core", true);
            var o = Activator.CreateInstance(t);
            t.GetProperty("v4").SetValue(o, "x");
            Assert.Equal("x", t.GetProperty("v4").GetValue(o));
            Assert.Null(t.GetProperty("v5"));
        }
    }
}
