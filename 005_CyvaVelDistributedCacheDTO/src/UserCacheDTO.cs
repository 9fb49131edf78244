/*
 * Holds one user record for the cache: a login name, an id, a password, role and group id lists as
 * strings, a display name, a department, an active flag and a company id. All members are plain
 * get/set wrappers, so the class neither parses RoleIds or GroupIds nor transforms the password.
 * What is set is what gets serialized.
 */
using System;
namespace CyvaVel.Distributed.CacheDTO
{
	#region SerializableAttribute

	[Serializable]
	public class UserCacheDTO
	{
		#region Private Declarations

		private string _userAccount;
		private string _userId;
		private string _password;
		private string _roleIds;
		private string _groupIds;
		private string _name;
		private int _departmentId;
		private bool _isActive;
		private string _family;
		private string _url;
		private string _pic;
		private int _companyId;

		#endregion
		
		#region Public Properties
		
		public string UserName
		{
			get { return _userAccount; }
			set { _userAccount = value; }
		}

		public string UserId_NG
		{
			get { return _userId; }
			set { _userId = value; }
		}

		public string PassWord
		{
			get { return _password; }
			set { _password = value; }
		}

		public string RoleIds
		{
			get { return _roleIds; }
			set { _roleIds = value; }
		}

		public string GroupIds
		{
			get { return _groupIds; }
			set { _groupIds = value; }
		}

		/// <summary>
		/// XingMing reads and writes _name.
		/// </summary>
		public string XingMing
		{
			get { return _name; }
			set { _name = value; }
		}

		public int departmentId_NI
		{
			get { return _departmentId; }
			set { _departmentId = value; }
		}

		/// <summary>
		/// IsApproved_NB is backed by _isActive.
		/// </summary>
		public bool IsApproved_NB
		{
			get { return _isActive; }
			set { _isActive = value; }
		}

		public string family_NG
		{
			get { return _family; }
			set { _family = value; }
		}

		public string url
		{
			get { return _url; }
			set { _url = value; }
		}

		/// <summary>
		/// property reads and writes _pic, not a field named for it.
		/// </summary>
		public string property
		{
			get { return _pic; }
			set { _pic = value; }
		}

		public int companyId
		{
			get { return _companyId; }
			set { _companyId = value; }
		}
		#endregion

		#region Constructors
		
		public UserCacheDTO()
		{
		}
		
		#endregion
	}
	#endregion
}
