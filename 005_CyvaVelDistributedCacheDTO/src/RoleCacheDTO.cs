/*
 * Holds one role record for the cache, keyed by a string role id rather than the int ID that the
 * other cache records use. There is no logic, and a new instance has both ints at 0 and the
 * strings null.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class RoleCacheDTO
	{
		#region Private Declarations

		private string _roleId;
		private int _companyId;
		private int _categoryId;
		private string _roleName;
		private string _description;

		#endregion
		
		#region Public Properties
		
		/// <summary>
		/// The id is a string, and no format check is applied to it.
		/// </summary>
		public string RoleId_G
		{
			get { return _roleId; }
			set { _roleId = value; }
		}

		public int companyId
		{
			get { return _companyId; }
			set { _companyId = value; }
		}

		public int categoryId_NI
		{
			get { return _categoryId; }
			set { _categoryId = value; }
		}

		public string RoleName
		{
			get { return _roleName; }
			set { _roleName = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		#endregion

		#region Constructors
		
		public RoleCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
