/*
 * Holds one category record for the cache as a flat, serializable set of fields, each exposed
 * through a get/set property with no checks or logic. A new instance leaves the ints at 0, the
 * bool false and the strings null until the caller sets them.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	/// <summary>
	/// Field-based serialization copies the private fields, so renaming or retyping one changes
	/// what entries already in the cache contain.
	/// </summary>
	[Serializable]
	public class CategoryCacheDTO
	{
		#region Private Declarations

		private int _cacheId;
		private int _companyId;
		private string _categoryName;
		private int _categoryOrder;
		private bool _status;
		private string _ename;
		private int _parentId;
		private int _appId;
		private string _property;
		private string _timeStamp;

		#endregion
		
		#region Public Properties
		
		public int ID
		{
			get { return _cacheId; }
			set { _cacheId = value; }
		}

		public int companyId
		{
			get { return _companyId; }
			set { _companyId = value; }
		}

		public string categoryName
		{
			get { return _categoryName; }
			set { _categoryName = value; }
		}

		/// <summary>
		/// The property name differs from its field: cOrder_NI reads and writes _categoryOrder.
		/// </summary>
		public int cOrder_NI
		{
			get { return _categoryOrder; }
			set { _categoryOrder = value; }
		}

		public bool status_NB
		{
			get { return _status; }
			set { _status = value; }
		}

		public string eName
		{
			get { return _ename; }
			set { _ename = value; }
		}

		public int parentId_NI
		{
			get { return _parentId; }
			set { _parentId = value; }
		}

		public int appId_NI
		{
			get { return _appId; }
			set { _appId = value; }
		}

		public string property
		{
			get { return _property; }
			set { _property = value; }
		}

		public string t_NDT
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		#endregion

		#region Constructors
		
		public CategoryCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
