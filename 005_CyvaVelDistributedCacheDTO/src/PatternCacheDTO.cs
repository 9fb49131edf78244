/*
 * Holds one pattern record for the cache: its name, type id, order, validator text, required,
 * disabled and unique flags, and a property string. The properties wrap their fields directly with
 * no logic. The flags are only stored, so nothing here applies the validator or enforces
 * uniqueness.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class PatternCacheDTO
	{
		#region Private Declarations

		private int _cacheId;
		private int _companyId;
		private int _categoryId;
		private string _patternName;
		private int _patternTypeId;
		private int _patternOrder;
		private string _ename;
		private string _validator;
		private bool _required;
		private bool _disabled;
		private bool _isUnique;
		private int _isSortStatistic;
		private string _timeStamp;
		private string _property;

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

		/// <summary>
		/// pName, pTypeId_NI and pOrder_NI read and write _patternName, _patternTypeId and
		/// _patternOrder.
		/// </summary>
		public string pName
		{
			get { return _patternName; }
			set { _patternName = value; }
		}

		public int pTypeId_NI
		{
			get { return _patternTypeId; }
			set { _patternTypeId = value; }
		}

		public int pOrder_NI
		{
			get { return _patternOrder; }
			set { _patternOrder = value; }
		}

		public string eName
		{
			get { return _ename; }
			set { _ename = value; }
		}

		public string validator
		{
			get { return _validator; }
			set { _validator = value; }
		}

		public bool required_NB
		{
			get { return _required; }
			set { _required = value; }
		}

		public bool disabled_NB
		{
			get { return _disabled; }
			set { _disabled = value; }
		}

		public bool isUnique_NB
		{
			get { return _isUnique; }
			set { _isUnique = value; }
		}

		/// <summary>
		/// isSortStatistic_NI is an int, not a bool like the other flags, so it can hold values
		/// other than 0 and 1.
		/// </summary>
		public int isSortStatistic_NI
		{
			get { return _isSortStatistic; }
			set { _isSortStatistic = value; }
		}

		public string t_NDT
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}

		public string property
		{
			get { return _property; }
			set { _property = value; }
		}
		#endregion

		#region Constructors
		
		public PatternCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
