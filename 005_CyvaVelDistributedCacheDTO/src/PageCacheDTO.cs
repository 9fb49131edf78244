/*
 * Holds one page record for the cache: names, a type, property and template strings, an editable
 * flag, and its place in a tree through parentId_NI and pageOrder_NI. Every property wraps its
 * field directly, so the class does no checks. A new instance has its ints at 0, the bool false
 * and the strings null.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class PageCacheDTO
	{
		#region Private Declarations

		private int _cacheId;
		private int _companyId;
		private int _categoryId;
		private string _pageName;
		private int _type;
		private string _pageProperty;
		private string _uIname;
		private bool _isEditable;
		private int _parentId;
		private int _pageOrder;
		private int _dif;
		private string _template;
		private string _timeStamp;

		#endregion
		
		#region Public Properties
		
		public int ID
		{
			get { return _cacheId; }
			set { _cacheId = value; }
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

		public string pageName
		{
			get { return _pageName; }
			set { _pageName = value; }
		}

		/// <summary>
		/// pageType_NS is an int backed by _type, and no range is enforced, so any int value is
		/// stored as given.
		/// </summary>
		public int pageType_NS
		{
			get { return _type; }
			set { _type = value; }
		}

		public string pageProperty
		{
			get { return _pageProperty; }
			set { _pageProperty = value; }
		}

		/// <summary>
		/// UIname is kept separately from pageName, and nothing here keeps the two in step.
		/// </summary>
		public string UIname
		{
			get { return _uIname; }
			set { _uIname = value; }
		}

		public bool isEditable_NB
		{
			get { return _isEditable; }
			set { _isEditable = value; }
		}

		public int parentId_NI
		{
			get { return _parentId; }
			set { _parentId = value; }
		}

		public int pageOrder_NI
		{
			get { return _pageOrder; }
			set { _pageOrder = value; }
		}

		public int dif_NI
		{
			get { return _dif; }
			set { _dif = value; }
		}

		public string template
		{
			get { return _template; }
			set { _template = value; }
		}

		public string t_NDT
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		#endregion

		#region Constructors
		
		public PageCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
