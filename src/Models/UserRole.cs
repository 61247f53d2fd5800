/*
 * One role_tb row, with Id from r_id and Name from r_name; it is listed on its own and nested as
 * UserInfo.Role.
 */
using Newtonsoft.Json;
using System.Web;
using System.Web.Mvc;

namespace backManament_aspnet.Models
{
    public class UserRole
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
