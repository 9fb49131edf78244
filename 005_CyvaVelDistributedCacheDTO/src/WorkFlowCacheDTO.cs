/*
 * Holds one workflow record for the cache, joining two tag ids with a company, a category, a
 * pattern and a string role id. The properties wrap their fields directly. Nothing here checks
 * that tagId1_NI and tagId2_NI differ or that the role id matches a cached role.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class WorkFlowCacheDTO
	{
		#region Private Declarations

		private int _cacheId;
		private int _tagId1;
		private int _tagId2;
		private int _companyId;
		private int _categoryId;
		private int _patternId;
		private string _roleId;
		private string _timeStamp;

		#endregion
		
		#region Public Properties
		
		public int ID
		{
			get { return _cacheId; }
			set { _cacheId = value; }
		}

		public int tagId1_NI
		{
			get { return _tagId1; }
			set { _tagId1 = value; }
		}

		public int tagId2_NI
		{
			get { return _tagId2; }
			set { _tagId2 = value; }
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

		/// <summary>
		/// roleId_NG is a string, matching the string RoleId_G of the role records rather than an
		/// int.
		/// </summary>
		public string roleId_NG
		{
			get { return _roleId; }
			set { _roleId = value; }
		}

		public string t_NDT
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		#endregion

		#region Constructors
		
		public WorkFlowCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
