/*
 * Holds one element record for the cache that ties a company, category, pattern and page together
 * by integer ids, with an order value and a related flag. The ids are not checked here, so nothing
 * stops one from pointing at a record that is absent from the cache.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class ElementCacheDTO
	{
		#region Private Declarations

		private int _cacheId;
		private int _companyId;
		private int _categoryId;
		private int _patternId;
		private int _pageId;
		private int _eorder;
		private string _timeStamp;
		private bool _isRelated;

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

		public int patternId_NI
		{
			get { return _patternId; }
			set { _patternId = value; }
		}

		public int pageId_NI
		{
			get { return _pageId; }
			set { _pageId = value; }
		}

		/// <summary>
		/// The order is only stored, so sorting by eorder_NI is left to whoever reads these
		/// objects.
		/// </summary>
		public int eorder_NI
		{
			get { return _eorder; }
			set { _eorder = value; }
		}

		public string t_NDT
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}

		public bool isRelated_NB
		{
			get { return _isRelated; }
			set { _isRelated = value; }
		}
		#endregion

		#region Constructors
		
		public ElementCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
