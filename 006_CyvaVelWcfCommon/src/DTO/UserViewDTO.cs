/*
 * Holds three serializable user records. UserViewDTO2 and UserViewDTO carry the same fields, but
 * UserViewDTO2 also implements INotifyPropertyChanged. In UserViewDTO2 only the roleNames setter
 * goes through SetField to raise PropertyChanged, so changes to the other properties raise no
 * event. cUser carries role and group IDs as strings, a url, a property string, and nullable
 * approval, department and family values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    public class UserViewDTO2: INotifyPropertyChanged
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string xingming { get; set; }
        
        public string Password { get; set; }
        public bool IsApproved { get; set; }
        public string roles { get; set; }

         private string rolenames;
        public string roleNames { get { return rolenames; } set { SetField(ref rolenames, value, "roleNames"); } }

        public int? departmentId { get; set; }
        // Implement INotifyPropertyChanged interface; subscribers are not part of the record
         [field: NonSerialized]
         public event PropertyChangedEventHandler PropertyChanged;
         // Create the OnPropertyChanged method to raise the event
         protected virtual void OnPropertyChanged(string propertyName)
         {
             // The delegate is copied to a local first, so a subscriber removed on another thread
             // between the null check and the call cannot cause a NullReferenceException.
             PropertyChangedEventHandler handler = PropertyChanged;
             if (handler != null)
             {
                 handler(this, new PropertyChangedEventArgs(propertyName));
             }
         }
         /// <summary>
         /// Returns false and raises nothing when the new value equals the stored one under
         /// EqualityComparer&lt;T&gt;.Default, which compares strings ordinally. Otherwise it
         /// stores the value, raises PropertyChanged with propertyName and returns true.
         /// </summary>
         protected bool SetField<T>(ref T field, T value, string propertyName)
         {
             if (EqualityComparer<T>.Default.Equals(field, value)) return false;
             field = value;
             OnPropertyChanged(propertyName);
             return true;
         }
    }
    [Serializable]
    public class UserViewDTO
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string xingming { get; set; }
        public string Password { get; set; }
        public bool IsApproved { get; set; }
        public string roles { get; set; }

        public string roleNames { get; set; }

        public int? departmentId { get; set; }
    }
        [Serializable]
    public class cUser
    {
        public string UserName { get; set; }
        public Guid? UserId { get; set; }
        public string PassWord { get; set; }
        /// <summary>How PassWord is kept: 1 hashed with PasswordSalt (SCS.HashPassword), otherwise clear.</summary>
        public int? PasswordFormat { get; set; }
        public string PasswordSalt { get; set; }
        public string RoleIds { get; set; }
        public string GroupIds { get; set; }
        public string XingMing { get; set; }
        public int? departmentId { get; set; }
        public bool? IsApproved { get; set; }
        public string url { get; set; }
        public string property { get; set; }
        public Guid? family { get; set; }

    }
   
}
