/*
 * Carries one menu_tb row to the client as strings; ParentId refers to another row's Id, which is
 * how menu-tree-list finds a node's children. ActionMenu has no JsonProperty, so it keeps its own
 * name in JSON.
 */
using Newtonsoft.Json;
using System;

namespace backManament_aspnet.Models
{
    public class Menu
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

        /// <summary>
        /// Action
        /// </summary>
        [JsonProperty(PropertyName = "menuAction")]
        public string Action { get; set; }

        /// <summary>
        /// 父节点ID
        /// </summary>
        [JsonProperty(PropertyName = "parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// 具体执行方法
        /// </summary>
        public string ActionMenu { get; internal set; }
    }
}
