/*
 * Holds one user together with its role. The login page builds it from a row joining user_tb and
 * role_tb and stores it in session under "loginUser", where the list page reads Name. Both pages
 * fill every property except password, so a session user carries no password. JSON names are
 * lowercase.
 */
using Newtonsoft.Json;
using System.Web;

namespace backManament_aspnet.Models
{
    public class UserInfo
    {
        /// <summary>
        /// 账号
        /// </summary>
        [JsonProperty(PropertyName = "account")]
        public string Account { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        [JsonProperty(PropertyName = "tel")]
        public string Tel { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string password { get; set; }
        
        /// <summary>
        /// 头像
        /// </summary>
        [JsonProperty(PropertyName = "headImage")]
        public string HeadImage { get; set; }

        /// <summary>
        /// 用户角色
        /// </summary>
        [JsonProperty(PropertyName = "role")]
        public UserRole Role { get; set; }

    }
}
