/*
 * Holds one status map record for the cache, linking a pattern and a group to a category and
 * company, with a depth and an init flag. The properties wrap their fields with no checks, and a
 * new instance has all ints at 0 and init_NB false.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class StatusMapCacheDTO
	{
		#region Private Declarations

		private int _cacheId;
		private int _patternId;
		private int _groupId;
		private int _depth;
		private int _categoryId;
		private int _companyId;
		private string _timeStamp;
		private bool _init;

		#endregion
		
		#region Public Properties
		
		public int ID
		{
			get { return _cacheId; }
			set { _cacheId = value; }
		}

		public int patternId_NI
		{
			get { return _patternId; }
			set { _patternId = value; }
		}

		public int groupId_NI
		{
			get { return _groupId; }
			set { _groupId = value; }
		}

		/// <summary>
		/// depth_NI has no range check, so negative values are stored as given.
		/// </summary>
		public int depth_NI
		{
			get { return _depth; }
			set { _depth = value; }
		}

		public int categoryId_NI
		{
			get { return _categoryId; }
			set { _categoryId = value; }
		}

		public int companyId_NI
		{
			get { return _companyId; }
			set { _companyId = value; }
		}

		public string t_NDT
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}

		public bool init_NB
		{
			get { return _init; }
			set { _init = value; }
		}
		#endregion

		#region Constructors
		
		public StatusMapCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
