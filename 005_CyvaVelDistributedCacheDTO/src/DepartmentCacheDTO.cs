/*
 * Holds one department record for the cache as plain serializable fields behind get/set
 * properties, with no validation. A new instance has its ints at 0 and its strings null, so an
 * unset parentId_NI reads the same as a stored 0.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class DepartmentCacheDTO
	{
		#region Private Declarations

		private int _cacheId;
		private string _departmentName;
		private int _parentId;
		private string _departmentDesc;
		private string _leader;
		private int _companyId;
		private string _timeStamp;

		#endregion
		
		#region Public Properties
		
		public int ID
		{
			get { return _cacheId; }
			set { _cacheId = value; }
		}

		public string departmentName
		{
			get { return _departmentName; }
			set { _departmentName = value; }
		}

		public int parentId_NI
		{
			get { return _parentId; }
			set { _parentId = value; }
		}

		public string departmentDesc
		{
			get { return _departmentDesc; }
			set { _departmentDesc = value; }
		}

		/// <summary>
		/// The leader is kept as a string with no format check, so any value, including null, is
		/// accepted.
		/// </summary>
		public string leader_NG
		{
			get { return _leader; }
			set { _leader = value; }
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
		#endregion

		#region Constructors
		
		public DepartmentCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
