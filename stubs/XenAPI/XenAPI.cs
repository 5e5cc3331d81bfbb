// STAND-IN for the XenAPI C# bindings, which no registry serves here. It holds just the types
// and members that Xen Backup's programs call, written from those calls. Every call is one
// JSON-RPC request (method "Class.call", the session's reference first) to https://host:port/jsonrpc.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace XenAPI
{
    public enum vm_power_state { Halted, Paused, Running, Suspended, unknown }
    public enum task_status_type { pending, success, failure, cancelling, cancelled, unknown }
    public enum vbd_type { CD, Disk, Floppy, unknown }
    public enum vdi_type { system, user, ephemeral, suspend, crashdump, ha_statefile, metadata, redo_log, rrd, pvs_cache, cbt_metadata, unknown }

    /// <summary>An error answered by the server: its error words.</summary>
    public class Failure : Exception
    {
        public List<string> ErrorDescription { get; private set; }

        public Failure(List<string> errorDescription) : base(string.Join(" ", errorDescription))
        {
            ErrorDescription = errorDescription;
        }
    }

    public static class Helper
    {
        public const string NullOpaqueRef = "OpaqueRef:NULL";
    }

    /// <summary>A reference to a server object; it stands for its reference string.</summary>
    [JsonConverter(typeof(XenRefConverter))]
    public class XenRef<T>
    {
        public readonly string opaque_ref;

        public XenRef(string opaqueRef)
        {
            opaque_ref = opaqueRef;
        }

        public static implicit operator string(XenRef<T> xenRef)
        {
            return xenRef == null ? null : xenRef.opaque_ref;
        }

        public static implicit operator XenRef<T>(string opaqueRef)
        {
            return opaqueRef == null ? null : new XenRef<T>(opaqueRef);
        }

        public override bool Equals(object obj)
        {
            XenRef<T> other = obj as XenRef<T>;
            return other != null && other.opaque_ref == opaque_ref;
        }

        public override int GetHashCode()
        {
            return opaque_ref == null ? 0 : opaque_ref.GetHashCode();
        }

        public override string ToString()
        {
            return opaque_ref;
        }
    }

    internal class XenRefConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(XenRef<>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : Activator.CreateInstance(objectType, reader.Value.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    public class Session
    {
        private static int _id;
        private readonly string _url;
        public string opaque_ref;

        public Session(string host, int port)
        {
            _url = "https://" + host + ":" + port + "/jsonrpc";
        }

        public void login_with_password(string username, string password, string version, string originator)
        {
            opaque_ref = Call<string>("session.login_with_password", false, username, password, version, originator);
        }

        public void logout()
        {
            Call<object>("session.logout", true);
            opaque_ref = null;
        }

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        });

        /// <summary>One JSON-RPC request; the session's reference goes first where withSession.</summary>
        internal T Call<T>(string method, bool withSession, params object[] args)
        {
            List<object> parameters = new List<object>();
            if (withSession)
                parameters.Add(opaque_ref);
            parameters.AddRange(args);
            JObject request = new JObject(
                new JProperty("jsonrpc", "2.0"),
                new JProperty("method", method),
                new JProperty("params", JArray.FromObject(parameters, Serializer)),
                new JProperty("id", System.Threading.Interlocked.Increment(ref _id)));

            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(_url);
            http.Method = "POST";
            http.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(request.ToString(Formatting.None));
            using (Stream stream = http.GetRequestStream())
                stream.Write(body, 0, body.Length);
            JObject response;
            using (WebResponse answer = http.GetResponse())
            using (StreamReader reader = new StreamReader(answer.GetResponseStream(), Encoding.UTF8))
                response = JObject.Parse(reader.ReadToEnd());

            JToken error = response["error"];
            if (error != null && error.Type != JTokenType.Null)
            {
                List<string> words = new List<string> { (string)error["message"] };
                if (error["data"] is JArray data)
                    foreach (JToken word in data)
                        words.Add(word.ToString());
                throw new Failure(words);
            }
            JToken result = response["result"];
            return result == null || result.Type == JTokenType.Null ? default(T) : result.ToObject<T>(Serializer);
        }
    }

    /// <summary>The calls every class of the API has, named after the class.</summary>
    public abstract class XenObject<T> where T : XenObject<T>
    {
        public string uuid;
        public string name_label;
        public string name_description;

        protected static string Method(string call)
        {
            return typeof(T).Name + "." + call;
        }

        public static List<XenRef<T>> get_all(Session session)
        {
            return session.Call<List<XenRef<T>>>(Method("get_all"), true);
        }

        public static T get_record(Session session, string _ref)
        {
            return session.Call<T>(Method("get_record"), true, _ref);
        }

        public static XenRef<T> get_by_uuid(Session session, string _uuid)
        {
            return session.Call<XenRef<T>>(Method("get_by_uuid"), true, _uuid);
        }

        public static List<XenRef<T>> get_by_name_label(Session session, string _label)
        {
            return session.Call<List<XenRef<T>>>(Method("get_by_name_label"), true, _label);
        }

        public static void destroy(Session session, string _ref)
        {
            session.Call<object>(Method("destroy"), true, _ref);
        }
    }

    public class VM : XenObject<VM>
    {
        public vm_power_state power_state;
        public bool is_a_template;
        public bool is_a_snapshot;
        public bool is_control_domain;
        public string[] tags = new string[0];
        public List<XenRef<VBD>> VBDs = new List<XenRef<VBD>>();

        public bool IsRunning()
        {
            return power_state == vm_power_state.Running || power_state == vm_power_state.Paused;
        }

        public string Name()
        {
            return name_label;
        }

        public bool is_a_real_vm()
        {
            return !is_a_template && !is_a_snapshot && !is_control_domain;
        }

        public static void shutdown(Session session, string _vm)
        {
            session.Call<object>("VM.shutdown", true, _vm);
        }

        public static void hard_shutdown(Session session, string _vm)
        {
            session.Call<object>("VM.hard_shutdown", true, _vm);
        }

        public static void start(Session session, string _vm, bool _start_paused, bool _force)
        {
            session.Call<object>("VM.start", true, _vm, _start_paused, _force);
        }

        public static XenRef<VM> snapshot(Session session, string _vm, string _new_name)
        {
            return session.Call<XenRef<VM>>("VM.snapshot", true, _vm, _new_name);
        }

        public static XenRef<Task> async_copy(Session session, string _vm, string _new_name, string _sr)
        {
            return session.Call<XenRef<Task>>("Async.VM.copy", true, _vm, _new_name, _sr);
        }

        public static List<XenRef<VM>> get_snapshots(Session session, string _vm)
        {
            return session.Call<List<XenRef<VM>>>("VM.get_snapshots", true, _vm);
        }

        public static bool get_is_a_snapshot(Session session, string _vm)
        {
            return session.Call<bool>("VM.get_is_a_snapshot", true, _vm);
        }

        public static void set_is_a_template(Session session, string _vm, bool _value)
        {
            session.Call<object>("VM.set_is_a_template", true, _vm, _value);
        }

        public static void set_ha_always_run(Session session, string _vm, bool _value)
        {
            session.Call<object>("VM.set_ha_always_run", true, _vm, _value);
        }

        public static void set_name_description(Session session, string _vm, string _value)
        {
            session.Call<object>("VM.set_name_description", true, _vm, _value);
        }
    }

    public class SR : XenObject<SR>
    {
        public string type;
        public long physical_size;
        public long physical_utilisation;

        public long FreeSpace()
        {
            return physical_size - physical_utilisation;
        }
    }

    public class VDI : XenObject<VDI>
    {
        public long virtual_size;
        public vdi_type type;
    }

    public class VBD : XenObject<VBD>
    {
        public XenRef<VDI> VDI;
        public string userdevice;
        public vbd_type type;
    }

    public class Task : XenObject<Task>
    {
        public double progress;
        public task_status_type status;
        public string result;
        public string[] error_info = new string[0];

        public static void cancel(Session session, string _task)
        {
            session.Call<object>("Task.cancel", true, _task);
        }

        public static task_status_type get_status(Session session, string _task)
        {
            return session.Call<task_status_type>("Task.get_status", true, _task);
        }

        public static double get_progress(Session session, string _task)
        {
            return session.Call<double>("Task.get_progress", true, _task);
        }
    }

    public class Host : XenObject<Host>
    {
        public string hostname;
        public Dictionary<string, string> software_version = new Dictionary<string, string>();
        public List<XenRef<PIF>> PIFs = new List<XenRef<PIF>>();
    }

    public class PIF : XenObject<PIF>
    {
        public string device;
        public string MAC;
        public string IP;
        public bool physical;
        public bool management;
    }

    public class Pool : XenObject<Pool>
    {
        public XenRef<Host> master;
    }
}
