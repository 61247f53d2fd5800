/*
 * Sends a value as a JSON response using Json.NET, so the JsonProperty names and opt-in rules on
 * the models decide the output. Controllers set only Data, so the defaults apply: content type
 * application/json, the response's own encoding, no indentation and default serializer settings.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Web.Mvc;

namespace backManament_aspnet.Utilities
{
    public class JsonNetResult : ActionResult
    {
        public JsonNetResult()
        {
            // Creating the settings here lets callers adjust them without a null check before the
            // result runs.
            this.SerializerSettings = new JsonSerializerSettings();
        }

        //  
        // 摘要: 
        //     获取或设置内容编码。
        //  
        // 返回结果: 
        //     内容编码。
        public Encoding ContentEncoding
        {
            get;
            set;
        }
        //  
        // 摘要: 
        //     获取或设置内容类型。
        //  
        // 返回结果: 
        //     内容类型。
        public string ContentType
        {
            get;
            set;
        }
        //  
        // 摘要: 
        //     获取或设置正在被序列化的数据。
        //  
        // 返回结果: 
        //     对象的数据将被序列化。
        public object Data
        {
            get;
            set;
        }
        //  
        // 摘要: 
        //     获取或设置在序列化时要使用的 JsonSerializerSettings。
        //  
        // 返回结果: 
        //     与序列化相关的设置。
        public JsonSerializerSettings SerializerSettings { get; set; }

        public Formatting Formatting { get; set; }

        //  
        // 参数: 
        //   context:
        //     控制器内容的上下文，其中包括 HTTP 内容、请求上下文和用于此结果的路由数据。
        //  
        // 异常: 
        //   T:System.ArgumentNullException:
        //     context 参数是 null。
        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var response = context.HttpContext.Response;

            response.ContentType = !string.IsNullOrEmpty(ContentType) ? ContentType : "application/json";

            if (ContentEncoding != null)
            {
                response.ContentEncoding = ContentEncoding;
            }

            // A null Data writes no body, which leaves an application/json response with empty
            // content. The writer is flushed but not closed, so the response output stays open for
            // the framework to finish.
            if (Data != null)
            {
                JsonTextWriter writer = new JsonTextWriter(response.Output) { Formatting = Formatting };
                JsonSerializer serializer = JsonSerializer.Create(SerializerSettings);
                serializer.Serialize(writer, Data);
                writer.Flush();
            }
        }
    }
}
