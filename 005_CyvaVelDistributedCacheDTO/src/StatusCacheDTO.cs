/*
 * Holds one status record for the cache with its name, its order, the pattern and group it belongs
 * to, a parent id for nesting, a type, and two free string slots. Each property wraps one field
 * directly, so nothing in this class links groupId_NI or patternId_NI to a status map or pattern.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class StatusCacheDTO
	{
		#region Private Declarations

		private int _cacheId;
		private string _statusName;
		private int _companyId;
		private int _categoryId;
		private int _statusOrder;
		private int _patternId;
		private int _parentId;
		private int _type;
		private string _data1;
		private string _data2;
		private int _groupId;
		private string _timeStamp;

		#endregion
		
		#region Public Properties
		
		public int ID
		{
			get { return _cacheId; }
			set { _cacheId = value; }
		}

		public string statusName
		{
			get { return _statusName; }
			set { _statusName = value; }
		}

		public int companyId_NI
		{
			get { return _companyId; }
			set { _companyId = value; }
		}

		public int categoryId_NI
		{
			get { return _categoryId; }
			set { _categoryId = value; }
		}

		public int statusOrder_NI
		{
			get { return _statusOrder; }
			set { _statusOrder = value; }
		}

		public int patternId_NI
		{
			get { return _patternId; }
			set { _patternId = value; }
		}

		public int parentId_NI
		{
			get { return _parentId; }
			set { _parentId = value; }
		}

		/// <summary>
		/// stype_NI is backed by _type, and any int is accepted.
		/// </summary>
		public int stype_NI
		{
			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// data1 and data2 are untyped strings. Nothing here gives them a format, and they start
		/// null.
		/// </summary>
		public string data1
		{
			get { return _data1; }
			set { _data1 = value; }
		}

		public string data2
		{
			get { return _data2; }
			set { _data2 = value; }
		}

		public int groupId_NI
		{
			get { return _groupId; }
			set { _groupId = value; }
		}

		public string t_NDT
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		#endregion

		#region Constructors
		
		public StatusCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
