/*
 * Serves each OWIN request in one of three ways: as a script or style bundle, as a file under the
 * process working directory, or as an MVC or Web API controller action found through the route
 * table. Otherwise it sets a 404 or 500 status and calls the next middleware callback. For
 * actions, the controller type is found by reflection, and parameters are gathered from route
 * values, the query string and the request body. An overload is then chosen, and TryFitParameters
 * and the two TryConvert overloads turn the strings into typed arguments. View results are
 * rendered with RazorEngine from the first template path that exists, while anything else goes
 * through WriteObject, which picks JSON, XML or plain text from the Accept header. Access needs
 * the configured Windows role, or the domain users group SID when none is configured, unless the
 * controller or action allows anonymous use; otherwise an NTLM challenge is issued.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Routing;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using System.Xml.Serialization;

using log4net;

using Newtonsoft.Json;
using RazorEngine;
using RazorEngine.Templating;

using Microsoft.Owin;

namespace Priletra.update.service.MvcHandler
{
    public static class MvcHandler
    {
        /// <summary>
        /// Shared logger for every request handled here; debug messages trace routing, MIME
        /// decisions and authorization, and errors record the 500.1 and 500.2 paths.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("MVCHandler");
        /// <summary>
        /// Shared Web API configuration attached to every request message built for an
        /// ApiController in Handle, so all Web API actions see the same configuration object.
        /// </summary>
        public static HttpConfiguration WebApiConfiguration = new HttpConfiguration();
        /// <summary>
        /// Search paths for a view, tried in order and the first existing file wins: {0} is the
        /// controller segment, {1} the view name or action, {2} the area. Area folders come before
        /// the root Views folder, the controller folder before Shared, and .vbhtml before .cshtml.
        /// With controller "Home", action "index" and no area, the first candidate is
        /// "./Areas//Views/Home/index.vbhtml", because a null area formats as an empty string.
        /// </summary>
        public static readonly string[] ViewTemplates = new[]
        {
            "./Areas/{2}/Views/{0}/{1}.vbhtml",
            "./Areas/{2}/Views/{0}/{1}.cshtml",
            "./Areas/{2}/Views/Shared/{1}.vbhtml",
            "./Areas/{2}/Views/Shared/{1}.cshtml",
            "./Views/{0}/{1}.vbhtml",
            "./Views/{0}/{1}.cshtml",
            "./Views/Shared/{1}.vbhtml",
            "./Views/Shared/{1}.cshtml"
        };

        /// <summary>
        /// Same layout and order as ViewTemplates, but each path points into a DisplayTemplates
        /// subfolder, with the placeholders in the same positions.
        /// </summary>
        public static readonly string[] DisplayTemplates = new[]
        {
            "./Areas/{2}/Views/{0}/DisplayTemplates/{1}.vbhtml",
            "./Areas/{2}/Views/{0}/DisplayTemplates/{1}.cshtml",
            "./Areas/{2}/Views/Shared/DisplayTemplates/{1}.vbhtml",
            "./Areas/{2}/Views/Shared/DisplayTemplates/{1}.cshtml",
            "./Views/{0}/DisplayTemplates/{1}.vbhtml",
            "./Views/{0}/DisplayTemplates/{1}.cshtml",
            "./Views/Shared/DisplayTemplates/{1}.vbhtml",
            "./Views/Shared/DisplayTemplates/{1}.cshtml",
        };

#pragma warning disable SYSLIB0050
        /// <summary>
        /// Each thread has its own copy. Handle stores the current ViewContext here just before a
        /// Razor template runs and clears it in a finally block, so code running inside the
        /// template on that thread can reach the MVC view context.
        /// </summary>
        [ThreadStatic]
        internal static ViewContext MvcTemplateViewContext;
#pragma warning restore SYSLIB0050

        /// <summary>
        /// Computed once, when the type is initialized. It reads the current domain's objectSid
        /// from Active Directory and builds from it the SID string of that domain's Domain Users
        /// group. Handle uses this string as the required role whenever
        /// WebServerConfiguration.WindowsAuthenticationRole is blank.
        /// </summary>
        private static readonly string AccountDomainUserSid = new SecurityIdentifier(WellKnownSidType.AccountDomainUsersSid, new SecurityIdentifier((byte[])System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().GetDirectoryEntry().Properties["objectSid"].Value, 0)).Value;

        /// <summary>
        /// Converts one request string to NewType and returns false when it cannot. String targets
        /// take the value as is, even null. Nullable&lt;T&gt; maps a blank value to null and
        /// otherwise recurses with T. Other targets fail on blank input. Enums match by name or by
        /// number. Primitives, DateTime and decimal use the matching TryParse, and any other type
        /// fails.
        /// </summary>
        private static bool TryConvert(string Value, Type NewType, out object Result)
        {
            // Checked first, so a string target accepts blank or null input that the blank check
            // below would reject.
            if (NewType == typeof(string))
            {
                Result = Value;
                return true;
            }

            if (NewType.IsGenericType && NewType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // For a nullable target a blank value is a successful null, so an optional numeric
                // query parameter such as "?page=" binds to null instead of failing.
                if (string.IsNullOrWhiteSpace(Value))
                {
                    Result = null;
                    return true;
                }
                else
                    return TryConvert(Value, NewType.GenericTypeArguments[0], out Result);
            }

            // A non-nullable target with blank input is a failure, not a default value, so
            // TryFitParameters rejects the whole overload.
            if (string.IsNullOrWhiteSpace(Value))
            {
                Result = null;
                return false;
            }

            if (NewType.IsEnum)
            {
                // The input is lowercased once and compared with each lowercased enum name, so the
                // name match ignores case. Enum.Format with "d" gives the underlying number, so
                // for an enum member Red = 1 both "RED" and "1" select Red. Boxed enum values are
                // never null, so the method returns false only when nothing matches.
                Value = Value.ToLower();
                Result = NewType.GetEnumValues()
                                .Cast<object>()
                                .Where(X => NewType.GetEnumName(X).ToLower() == Value ||
                                            Enum.Format(NewType, X, "d") == Value
                                      )
                                .FirstOrDefault();
                return Result != null;
            }

            // DateTime and decimal are not primitive types, which is why they are named here
            // beside IsPrimitive. Primitives without a case below, such as IntPtr, fall through to
            // the failure at the end.
            if (NewType.IsPrimitive || NewType == typeof(DateTime) || NewType == typeof(decimal))
            {
                // Each TryParse overload without a format provider uses the current culture, so
                // decimal separators and date formats follow the service's culture settings.
                // Boolean accepts "true" or "false" in any case.
                switch (Type.GetTypeCode(NewType))
                {
                    case TypeCode.Int32:
                        Int32 i;
                        if (Int32.TryParse(Value, out i)) { Result = i; return true; }
                        break;

                    case TypeCode.Int64:
                        Int64 j;
                        if (Int64.TryParse(Value, out j)) { Result = j; return true; }
                        break;

                    case TypeCode.Int16:
                        Int16 k;
                        if (Int16.TryParse(Value, out k)) { Result = k; return true; }
                        break;

                    case TypeCode.UInt32:
                        UInt32 u;
                        if (UInt32.TryParse(Value, out u)) { Result = u; return true; }
                        break;

                    case TypeCode.UInt64:
                        UInt64 v;
                        if (UInt64.TryParse(Value, out v)) { Result = v; return true; }
                        break;

                    case TypeCode.UInt16:
                        UInt16 w;
                        if (UInt16.TryParse(Value, out w)) { Result = w; return true; }
                        break;

                    case TypeCode.SByte:
                        SByte a;
                        if (SByte.TryParse(Value, out a)) { Result = a; return true; }
                        break;

                    case TypeCode.Byte:
                        Byte b;
                        if (Byte.TryParse(Value, out b)) { Result = b; return true; }
                        break;

                    case TypeCode.Char:
                        Char c;
                        if (Char.TryParse(Value, out c)) { Result = c; return true; }
                        break;

                    case TypeCode.DateTime:
                        DateTime d;
                        if (DateTime.TryParse(Value, out d)) { Result = d; return true; }
                        break;

                    case TypeCode.Double:
                        Double e;
                        if (Double.TryParse(Value, out e)) { Result = e; return true; }
                        break;

                    case TypeCode.Single:
                        Single f;
                        if (Single.TryParse(Value, out f)) { Result = f; return true; }
                        break;

                    case TypeCode.Decimal:
                        Decimal g;
                        if (Decimal.TryParse(Value, out g)) { Result = g; return true; }
                        break;

                    case TypeCode.Boolean:
                        Boolean h;
                        if (Boolean.TryParse(Value, out h)) { Result = h; return true; }
                        break;
                }//!switch
            }//!if (IsPrimitive)

            // Reached when no parser matched the type or the chosen parser rejected the text.
            Result = null;
            return false;
        }//!function


        /// <summary>
        /// Converts all values given for one key. A string[] target takes the array unchanged.
        /// Other enumerable targets with exactly one generic argument get each element converted,
        /// and one bad element fails the whole conversion. Scalar targets use a single value.
        /// </summary>
        private static bool TryConvert(string[] Values, Type NewType, out object Result)
        {
            if (Values.GetType() == NewType)
            {
                Result = Values;
                return true;
            }

            // Strings are enumerable themselves, so they are excluded here to keep them on the
            // scalar path.
            if (NewType != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(NewType))
            {
                if (NewType.IsGenericType && NewType.GenericTypeArguments.Length == 1)
                {
                    var InnerType = NewType.GenericTypeArguments[0];
                    // Elements are collected in a List of the element type so that the typed list
                    // can be returned directly when the parameter type allows it.
                    var List = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(InnerType));
                    foreach (var Value in Values)
                    {
                        if (TryConvert(Value, InnerType, out var SubResult))
                        {
                            List.Add(SubResult);
                        }
                        else
                        {
                            Result = null;
                            return false;
                        }
                    }

                    // A parameter declared as a type that IList<T> can be assigned to receives the
                    // List<T> built above.
                    if (NewType.IsAssignableFrom(typeof(System.Collections.Generic.IList<>).MakeGenericType(InnerType)))
                    {
                        Result = List;
                        return true;
                    }

                    if (NewType.IsAssignableFrom(typeof(Array)))
                    {
                        var NewArray = Array.CreateInstance(NewType, List.Count);
                        for (var i = 0; i < List.Count; i++)
                        {
                            NewArray.SetValue(List[i], i);
                        }
                        Result = NewArray;
                        return true;
                    }
                }

                // Non-generic collections, and enumerables with more than one generic argument or
                // matching neither check above, cannot be bound.
                Result = null;
                return false;
            }
            else if (NewType.IsGenericType && NewType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // Nullable targets use the first value even when it is null, and the scalar
                // overload turns a blank value into null. With values ["", "5"], int? becomes
                // null.
                return TryConvert(Values?.FirstOrDefault(), NewType, out Result);
            }
            else
            {
                // Scalar targets use the first non-null value. With values ["", "5"], int gets ""
                // and fails, because blank input is rejected for non-nullable types.
                return TryConvert(Values?.Where(X => X != null).FirstOrDefault(), NewType, out Result);
            }
        }//!function


        /// <summary>
        /// Builds the argument list for Method in declaration order, or returns null when any
        /// parameter cannot be bound. Parameters are looked up by lowercased name, which matches
        /// the lowercased keys Handle builds. A parameter with no key, or marked [FromBody], is
        /// read from Body. When Body is null, such a parameter is skipped, so the result can be
        /// shorter than the parameter list; the multi-candidate path in Handle compares lengths for
        /// this reason.
        /// </summary>
        private static IEnumerable<object> TryFitParameters(MethodInfo Method, Dictionary<string, string[]> Parameters, string Body, string BodyContentType)
        {
            if (Method == null) return null;
            var List = new List<object>();

            foreach (var Parameter in Method.GetParameters())
            {
                // A query or route key never feeds a [FromBody] parameter, even when its name
                // matches; that parameter always goes to the body branch below.
                if (Parameters.ContainsKey(Parameter.Name.ToLower()) &&
                    !Parameter.GetCustomAttributes().OfType<FromBodyAttribute>().Any()
                )
                {
                    // One failed conversion rejects the whole method, so Handle can move on to
                    // another overload.
                    if (TryConvert(Parameters[Parameter.Name.ToLower()], Parameter.ParameterType, out var ConvertedValue))
                    {
                        List.Add(ConvertedValue);
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (Body != null)
                {
                    object Item = null;
                    // A missing content type or text/plain binds the raw body text as one scalar
                    // value. An empty body bound to a string parameter yields "", not null, so it
                    // counts as bound.
                    if (string.IsNullOrWhiteSpace(BodyContentType) || BodyContentType.Contains("text/plain"))
                    {
                        TryConvert(Body, Parameter.ParameterType, out Item);
                    }
                    else if (BodyContentType.Contains("application/json") || BodyContentType.Contains("application/javascript"))
                    {
                        // Deserialization errors are swallowed so a malformed body counts as
                        // unbound rather than aborting the request.
                        try
                        {
                            Item = JsonConvert.DeserializeObject(Body, Parameter.ParameterType);
                        }
                        catch (Exception)
                        {
                            Item = null;
                        }
                    }
                    else if (BodyContentType.Contains("application/xml"))
                    {
                        try
                        {
                            // The XmlSerializer is created for the parameter's declared type on
                            // each call, and parse errors are treated as unbound in the same way.
                            var XmlSerializer = new XmlSerializer(Parameter.ParameterType);
                            using var Stream = new StringReader(Body);
                            Item = XmlSerializer.Deserialize(Stream);
                        }
                        catch (Exception)
                        {
                            Item = null;
                        }
                    }

                    // Content types matched by none of the branches above, such as form posts,
                    // leave Item null. Such a parameter then binds only if it is optional.
                    if (Item != null)
                    {
                        List.Add(Item);
                    }
                    else if (Parameter.IsOptional)
                    {
                        // An optional parameter gets null here, not its declared default value.
                        List.Add(null);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return List.ToArray();
        }//!function


        /// <summary>
        /// Decides whether an action accepts the uppercase HTTP verb in Method. Only attributes
        /// deriving from the MVC ActionMethodSelectorAttribute are considered, and a method without
        /// any accepts every verb. If an AcceptVerbs attribute lists the verb, the method matches.
        /// Otherwise some selector's type name must start with "HTTP" plus the verb:
        /// HttpPostAttribute uppercases to "HTTPPOSTATTRIBUTE", which starts with "HTTPPOST".
        /// </summary>
        private static bool CheckHttpMethod(MethodInfo Action, string Method)
        {
            var Attributes = Action.GetCustomAttributes().OfType<ActionMethodSelectorAttribute>().ToArray();
            if (Attributes.Any() &&
                !Attributes.OfType<System.Web.Mvc.AcceptVerbsAttribute>()
                          .Any(X => X.Verbs.Any(Y => Y.ToUpper() == Method))
            )
            {
                return Attributes.Select(X => X.GetType().Name)
                                 .Any(X => X.ToUpper().StartsWith("HTTP" + Method));
            }
            return true;
        }//!function

        /// <summary>
        /// Serializable shape of an exception that WriteObject sends with status 500 as JSON or
        /// XML; InnerException mirrors the exception chain.
        /// </summary>
        public class Error
        {
            public string Message { get; set; }
            public string ExceptionMessage { get; set; }
            public string ExceptionType { get; set; }
            public string StackTrace { get; set; }
            public Error InnerException { get; set; }
            /// <summary>
            /// Message is preset in the constructor, so every serialized error carries the same
            /// fixed Message beside the real ExceptionMessage.
            /// </summary>
            public Error()
            {
                Message = "Fehler";
            }
        }

        /// <summary>
        /// Recursively converts an exception and its inner exceptions into Error objects; null
        /// input gives null, which ends the recursion at the innermost exception.
        /// </summary>
        private static Error ToError(Exception E)
        {
            return E == null ? null : new Error
            {
                InnerException = ToError(E.InnerException),
                ExceptionMessage = E.Message,
                ExceptionType = E.GetType().FullName,
                StackTrace = E.StackTrace
            };
        }

        /// <summary>
        /// Writes an action's return value to the response. Tasks are waited on first and replaced
        /// by their result. HttpResponseMessage is copied as is, and exceptions become a 500 Error
        /// payload. Any other value is serialized according to the request's Accept header. A fault
        /// raised by Wait, or by any serializer, escapes to the caller; from Handle that ends in
        /// the 500.1 handler.
        /// </summary>
        private static void WriteObject(IOwinContext Context, object Value, TextWriter Writer = null)
        {
            //Handle taks and wait
            if (Value is Task)
            {
                (Value as Task).Wait();

                // The Result property is read by reflection because the task's generic argument is
                // unknown at compile time. When the runtime type has no public Result property,
                // the value becomes null.
                var prop = Value.GetType().GetProperty("Result");
                if (prop != null) Value = prop.GetValue(Value);
                else Value = null;
            }

            if (Value is HttpResponseMessage Response)
            {
                // Status, content type, response headers and content headers are copied so that an
                // action returning HttpResponseMessage controls the whole response. Multi-valued
                // headers are joined with commas.
                Context.Response.StatusCode = (int)Response.StatusCode;
                if (Response.Content?.Headers?.ContentType != null) Context.Response.ContentType = Response.Content.Headers.ContentType.ToString();
                foreach (var H in Response.Headers) Context.Response.Headers.Append(H.Key, String.Join(",", H.Value));
                foreach (var H in Response.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>()) Context.Response.Headers.Append(H.Key, String.Join(",", H.Value));
                if (Response.Content != null)
                {
                    // The content stream is read synchronously and copied straight to the OWIN
                    // body, bypassing Writer.
                    using (var Stream = Response.Content.ReadAsStreamAsync().Result)
                    {
                        Stream.CopyTo(Context.Response.Body);
                    }
                }
            }
            else
            {
                var Accept = Context.Request.Accept ?? String.Empty;
                // Exceptions come mainly from Handle, which passes the inner exception of a failed
                // action call. The payload is XML only when Accept mentions application/xml and
                // JSON otherwise.
                if (Value is Exception E)
                {
                    Context.Response.StatusCode = 500;
                    Value = ToError(E);

                    if (Accept.Contains("application/xml"))
                    {
                        Context.Response.ContentType = "application/xml";
                        var Serializer = new XmlSerializer(Value.GetType());
                        Serializer.Serialize(Writer ?? new StreamWriter(Context.Response.Body), Value);
                    }
                    else
                    {
                        Context.Response.ContentType = "application/json";
                        (Writer ?? new StreamWriter(Context.Response.Body)).Write(JsonConvert.SerializeObject(Value));
                    }
                }
                else
                {
                    // Without a writer, the body is wrapped in a StreamWriter and the method calls
                    // itself once, so the content negotiation below always runs with a writer and
                    // that writer is flushed.
                    if (Writer == null)
                    {
                        using (var sw = new StreamWriter(Context.Response.Body))
                        {
                            WriteObject(Context, Value, sw);
                            sw.Flush();
                        }
                    }
                    else
                    {
                        if (Accept.Contains("application/json") ||
                            Accept.Contains("*/*") ||
                            string.IsNullOrWhiteSpace(Accept)
                        )
                        {
                            Context.Response.ContentType = "application/json";
                            Writer.Write(JsonConvert.SerializeObject(Value));
                        }
                        else if (Accept.Contains("application/javascript"))
                        {
                            Context.Response.ContentType = "application/javascript";
                            Writer.Write(JsonConvert.SerializeObject(Value));
                        }
                        else if (Accept.Contains("application/xml"))
                        {
                            // As with request bodies, the XmlSerializer is built for the runtime
                            // type of the value, so the payload type must be XML-serializable.
                            Context.Response.ContentType = "application/xml";
                            var Serializer = new XmlSerializer(Value.GetType());
                            Serializer.Serialize(Writer, Value);
                        }
                        else
                        {
                            // Any other Accept value falls back to the value's ToString text, and
                            // null writes nothing.
                            Context.Response.ContentType = "text/plain";
                            Writer.Write(Value?.ToString());
                        }

                        // Both the writer and the underlying body are flushed, so the content
                        // reaches the response even though Handle disposes its writer only after
                        // the action completes.
                        Writer.Flush();
                        Context.Response.Body.Flush();
                    }
                }
            }
        }//!function

        /// <summary>
        /// Lets a caller that holds only a non-generic Task get its result as Task&lt;object&gt;,
        /// by choosing a TaskAwaiter&lt;T&gt; closed over the task's runtime result type.
        /// </summary>
        private interface ITaskAwaiter
        {
            Task<object> Await(Task T);
        }

        /// <summary>
        /// The cast requires g to be a Task&lt;T&gt; for exactly this T and throws
        /// InvalidCastException otherwise; awaiting boxes the result.
        /// </summary>
        private class TaskAwaiter<T> : ITaskAwaiter
        {
            public async Task<object> Await(Task g)
            {
                return await (Task<T>)g;
            }
        }

        /// <summary>
        /// Maps each resolved template path to its own lock object, so renders of the same template
        /// run one at a time while different templates can render in parallel. Entries are added on
        /// first use and never removed.
        /// </summary>
        private static readonly Dictionary<string, object> SyncObjectDict = new Dictionary<string, object>();

        /// <summary>
        /// Entry point for each OWIN request. Authorization is computed first and then one branch
        /// serves the request: bundle, static file, or controller action. Callback, the next
        /// middleware, is awaited only on the 404 paths. Reason phrases tell the failures apart:
        /// 404.1 means no controller type, 404.2 an empty controller name, 404.3 no matching route,
        /// 404.4 no action or arguments, 500.1 an error while handling an action, and 500.2 any
        /// other error.
        /// </summary>
        internal static async Task Handle(IOwinContext Context, Func<Task> Callback)
        {
            Log.Debug(string.Format("New request from {0}:{1}.\nURI: {2}\nUser: {3}\nAuthenticated: {4}", Context.Request.RemoteIpAddress, Context.Request.RemotePort, Context.Request.Uri, Context.Request.User?.Identity?.Name, Context.Request.User?.Identity?.IsAuthenticated));

            try
            {
                if (Context.Request.User == null)
                {
                    var User = Context.Authentication.User;
                }

                // The required role is the configured Windows role, or the domain users SID when
                // that setting is blank. The role check is first tried through IsInRole.
                bool Authorized;
                try
                {
                    Authorized = Context.Authentication.User != null &&
                                    Context.Authentication.User.IsInRole(string.IsNullOrWhiteSpace(WebServerConfiguration.WindowsAuthenticationRole)
                                                                                ? AccountDomainUserSid
                                                                                : WebServerConfiguration.WindowsAuthenticationRole);
                }
                catch (SystemException)
                {
                    // If IsInRole throws a SystemException, the same role string is instead
                    // compared with the values of the user's claims.
                    Authorized = Context.Authentication.User != null &&
                                 Context.Authentication.User.Claims.Any(Claim => Claim.Value == (string.IsNullOrWhiteSpace(WebServerConfiguration.WindowsAuthenticationRole)
                                                                                                 ? AccountDomainUserSid
                                                                                                 : WebServerConfiguration.WindowsAuthenticationRole)
                                                                       );
                }

                Log.Debug(string.Format("User authorized to use service: {0}", Authorized));

                //Handle streaming web files
                var Bundle = string.IsNullOrWhiteSpace(Context.Request.Uri?.LocalPath) ? null : BundleTable.Bundles.GetBundleFor("~" + Context.Request.Uri.LocalPath);
                if (Bundle != null)
                {
                    var OwinHttpContext = new MvcHttpContextBaseWrapper(Context);
                    var BundleResponse = Bundle.GenerateBundleResponse(new BundleContext(OwinHttpContext, BundleTable.Bundles, "/"));
                    Context.Response.ContentType = BundleResponse.ContentType;
                    // The generated bundle text is written once and the writer is disposed when
                    // the block ends.
                    using (var sw = new StreamWriter(Context.Response.Body))
                    {
                        await sw.WriteAsync(BundleResponse.Content);
                    }
                }
                //Handle static files
                else if (!string.IsNullOrWhiteSpace(Context.Request.Uri?.LocalPath) &&
                         File.Exists("." + Context.Request.Uri.LocalPath)
                        )
                {
                    var ResultPath = "." + Context.Request.Uri.LocalPath;
                    // The MIME type is chosen from the file extension.
                    var MimeType = MimeMapping.GetMimeMapping(ResultPath);

                    Log.Debug("Mimetype for file '" + ResultPath + "' is " + MimeType);

                    // The check is case-sensitive, so only a lowercase ".svg" extension gets the
                    // SVG type forced.
                    if (ResultPath.EndsWith(".svg"))
                    {
                        MimeType = "image/svg+xml";
                        Log.Debug("Mimetype for svg file corrected to " + MimeType);
                    }

                    // Unlike bundles, static files require authorization. Unauthorized callers get
                    // an NTLM challenge and no content. A file whose MIME type is blank is not
                    // written at all.
                    if (!Authorized)
                    {
                        Context.Authentication.Challenge("NTLM");
                    }
                    else if (!string.IsNullOrWhiteSpace(MimeType))
                    {
                        Context.Response.ContentType = MimeType;


                        using FileStream fs = new(ResultPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        await fs.CopyToAsync(Context.Response.Body);
                    }
                }
                else
                {
                    // The OWIN context is wrapped as an HttpContextBase so the System.Web route
                    // table can match it.
                    var OwinHttpContext = new MvcHttpContextBaseWrapper(Context);
                    var RouteData = RouteTable.Routes.GetRouteData(OwinHttpContext);

                    // A route must supply both controller and action; otherwise the request is
                    // passed on with 404.3.
                    if (RouteData != null && RouteData.Values.ContainsKey("controller") && RouteData.Values.ContainsKey("action"))
                    {
                        // All output for the action, whether a view, serialized data or
                        // HttpContext.Current writes, goes through this one writer over the
                        // response body.
                        using (var sw = new StreamWriter(Context.Response.Body))
                        {
                            try
                            {
                                // Area and action are lowercased while the controller keeps its
                                // case. Later comparisons ignore case, but view template paths use
                                // these exact spellings.
                                var area = RouteData.DataTokens["area"]?.ToString().ToLower();
                                var controller = RouteData.Values["controller"]?.ToString();
                                var action = RouteData.Values["action"]?.ToString().ToLower();
                                bool noParams = false;
                                if (!string.IsNullOrWhiteSpace(controller))
                                {
                                    //Override windows update v4 controller errors
                                    if (String.Equals(controller, nameof(Controller.InstallationController.GetUpdateEntries), StringComparison.OrdinalIgnoreCase))
                                    {
                                        controller = "installation";
                                        action = nameof(Controller.InstallationController.GetUpdateEntries);
                                        noParams = true;
                                    }

                                    // For example, "home" becomes "homeController". It is matched
                                    // case-insensitively against simple type names in loaded
                                    // assemblies whose full name starts with the prefix below, and
                                    // the first match wins.
                                    var ControllerTypeName = controller + "Controller";

                                    var ControllerType = AppDomain.CurrentDomain.GetAssemblies()
                                                                                .Where(X => X.FullName.StartsWith("Priletra."))
                                                                                .SelectMany(X => X.GetTypes()
                                                                                                  .Where(y => String.Equals(y.Name, ControllerTypeName, StringComparison.OrdinalIgnoreCase))
                                                                                           )
                                                                                .FirstOrDefault();
                                    if (ControllerType != null)
                                    {
                                        // A System.Web HttpContext is created for this request,
                                        // with its response writing into sw and its request
                                        // carrying the route data, so code that reads
                                        // HttpContext.Current during the action sees this request.
                                        HttpContext.Current = new HttpContext(new HttpRequest(
                                                                                             OwinHttpContext.Request.AppRelativeCurrentExecutionFilePath,
                                                                                             Context.Request.Uri?.ToString(),
                                                                                             Context.Request.QueryString.Value
                                                                                             ),
                                                                              new HttpResponse(sw)
                                                                              )
                                        {
                                            Request =
                                           {
                                               RequestContext = {
                                                     RouteData = RouteData
                                               }
                                           }
                                        };

                                        // Anonymous access is checked independently of Authorized,
                                        // and either one is enough to run the action.
                                        var AllowRequest = IsAnonymousAllowed(ControllerType, action);
                                        if (Authorized || AllowRequest)
                                        {
                                            // The second argument disallows non-public
                                            // constructors, so controllers need a public
                                            // parameterless constructor.
                                            var ControllerObject = Activator.CreateInstance(ControllerType, false);

                                            // Every route value except controller and action is a
                                            // candidate parameter, with keys compared in
                                            // lowercase.
                                            var RouteParameters = RouteData.Values.Where(X => !new[] { "controller", "action" }.Contains(X.Key.ToLower()));
                                            var QueryParameters = Context.Request.Query;

                                            // This is the lowercased union of route and query
                                            // keys. Bracketed query keys such as "ids[0]" appear
                                            // here as separate keys until the merge below.
                                            var ParameterKeys = RouteParameters.Select(X => X.Key.ToLower())
                                                                       .Concat(QueryParameters.Select(X => X.Key.ToLower()))
                                                                       .Distinct()
                                                                       .ToArray();
                                            var Parameters = new Dictionary<string, string[]>();
                                            foreach (var ParameterKey in ParameterKeys)
                                            {
                                                // Query values are collected for the key itself and
                                                // for any key starting with key plus "[", so the key
                                                // "ids" also picks up the values of "ids[0]" and
                                                // "ids[]". ToArray never returns null, so only Any
                                                // decides the branch below.
                                                var Values = QueryParameters.Where(X => X.Key.ToLower() == ParameterKey.ToLower() || X.Key.ToLower().StartsWith(ParameterKey.ToLower() + "[")).SelectMany(X => X.Value).ToArray();

                                                if (Values != null                         &&
                                                    Values.Any()
                                                   )
                                                {
                                                    // When both the route and the query supply a key,
                                                    // the route value comes first. With route id=5 and
                                                    // query id=7, the values are ["5","7"], and a scalar
                                                    // int parameter binds 5 because the scalar
                                                    // conversion takes the first non-null value.
                                                    if (RouteData.Values.ContainsKey(ParameterKey))
                                                    {
                                                        var RouteValue = RouteData.Values[ParameterKey]?.ToString();
                                                        if (!string.IsNullOrEmpty(RouteValue))
                                                        {
                                                            Parameters.Add(
                                                                   ParameterKey,
                                                                   new[] { RouteValue }
                                                                   .Concat(Values)
                                                                   .ToArray()
                                                           );
                                                        }
                                                        else
                                                        {
                                                            Parameters.Add(ParameterKey, Values);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Parameters.Add(
                                                                   ParameterKey,
                                                                   Values
                                                           );
                                                    }
                                                }
                                                else if (RouteData.Values[ParameterKey] != UrlParameter.Optional)
                                                {
                                                    Parameters.Add(
                                                               ParameterKey,
                                                               new[] { RouteData.Values[ParameterKey]?.ToString() }
                                                       );
                                                }
                                            }

                                            // Bracketed keys are grouped by the text before "["
                                            // and merged. For example, "ids[0]"=["1"] and
                                            // "ids[1]"=["2"] become "ids"=["1","2"], and the
                                            // bracketed entries are removed. ToList copies the
                                            // matches first because Parameters is changed inside
                                            // the loop.
                                            foreach (var kv in Parameters.Where(kv => kv.Key.Contains("[")).ToList().GroupBy(kv => kv.Key.Substring(0, kv.Key.IndexOf("[", StringComparison.Ordinal))))
                                            {
                                                var k = kv.Key;
                                                var v = kv.SelectMany(g => g.Value).ToArray();

                                                if (Parameters.TryGetValue(k, out var parameterValues))
                                                {
                                                    Parameters[k] = parameterValues.Concat(v).ToArray();
                                                }
                                                else
                                                {
                                                    Parameters[k] = v;
                                                }
                                                foreach (var a in kv) Parameters.Remove(a.Key);
                                            }//!foreach

                                            // Body stays an empty string, never null, when there
                                            // is no request body; TryFitParameters relies on this
                                            // when it decides whether to read from the body.
                                            var Body = string.Empty;
                                            // Only POST and PUT requests are treated as having a
                                            // body; other verbs ignore any body that was sent.
                                            var HasBody = Context.Request.Method != null
                                                          &&
                                                          Context.Request.Body != null
                                                          &&
                                                          (Context.Request.Method.ToUpper() == "POST" || Context.Request.Method.ToUpper() == "PUT");
                                            if (HasBody)
                                            {
                                                // The body is buffered in memory and put back as the
                                                // request stream, so it can be read here as text and
                                                // again later, for example as Web API content. The
                                                // position is reset before and after reading, and
                                                // the StreamReader is left undisposed so the memory
                                                // stream stays open.
                                                var newStream = new MemoryStream();
                                                await Context.Request.Body.CopyToAsync(newStream);
                                                Context.Request.Body = newStream;
                                                newStream.Position = 0;
                                                Body = await new StreamReader(newStream).ReadToEndAsync();
                                                newStream.Position = 0;
                                            }

                                            // These bounds come from how many values the request
                                            // supplies. With query keys a and b on a POST, an
                                            // action needs at least 2 parameters and at most 3
                                            // required ones. noParams sets both bounds to 0, which
                                            // admits only overloads with no required parameters.
                                            var ParameterMinCount = noParams ? 0 : Parameters.Count;
                                            var ParameterMaxCount = noParams ? 0 : ParameterKeys.Length + (HasBody ? 1 : 0);

                                            // Candidates must match the action name ignoring case,
                                            // fit the parameter bounds, accept the HTTP verb, and
                                            // have a body whenever they use [FromBody]. They are
                                            // ordered by most required parameters first, then by
                                            // fewest total parameters, so the most specific
                                            // overload is tried first.
                                            var ActionMethods = ControllerType.GetMethods()
                                                                             .Where(X =>
                                                                                    String.Equals(X.Name, action, StringComparison.OrdinalIgnoreCase) &&
                                                                                    X.GetParameters()
                                                                                     .Count(Y => !Y.IsOptional) <= ParameterMaxCount &&
                                                                                    X.GetParameters().Length >= ParameterMinCount &&
                                                                                    CheckHttpMethod(X, Context.Request.Method.ToUpper()) &&
                                                                                    (HasBody ||
                                                                                        !X.GetParameters().Any(P => P.GetCustomAttributes().OfType<FromBodyAttribute>().Any())
                                                                                    )
                                                                             )
                                                                             .OrderByDescending(X => X.GetParameters().Count(Y => !Y.IsOptional))
                                                                             .ThenBy(X => X.GetParameters().Length)
                                                                             .ToArray();

                                            object[] Arguments = null;
                                            MethodInfo ActionMethodInfo = null;
                                            // With several candidates, the first overload in that
                                            // order is chosen if it names every supplied key as a
                                            // parameter and binds a full-length argument list. If
                                            // none qualifies, ActionMethodInfo stays null and the
                                            // request ends with 404.4.
                                            if (ActionMethods.Length > 1)
                                            {
                                                foreach (var ActionMethod in ActionMethods)
                                                {
                                                    var AllParametersMapped = true;
                                                    var ActionMethodParameters = ActionMethod.GetParameters();
                                                    foreach (var key in Parameters.Keys)
                                                    {
                                                        if (ActionMethodParameters.All(X => X.Name.ToLower() != key))
                                                        {
                                                            AllParametersMapped = false;
                                                            break;
                                                        }
                                                    }
                                                    if (AllParametersMapped)
                                                    {
                                                        Arguments = TryFitParameters(ActionMethod, Parameters, Body, Context.Request.ContentType)?.ToArray();
                                                        if (Arguments != null && Arguments.Length == ActionMethod.GetParameters().Length)
                                                        {
                                                            ActionMethodInfo = ActionMethod;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With one candidate or none, that method is used
                                                // directly. No candidate, or a failed fit, leaves a
                                                // null that leads to 404.4.
                                                ActionMethodInfo = ActionMethods.FirstOrDefault();
                                                if (!noParams)
                                                {
                                                    Arguments = TryFitParameters(ActionMethodInfo, Parameters, Body, Context.Request.ContentType)?.ToArray();
                                                }
                                                else
                                                {
                                                    Arguments = Array.Empty<object>();
                                                }
                                            }

                                            if (ActionMethodInfo != null &&
                                                Arguments != null
                                               )
                                            {
                                                object ActionResult;
                                                ControllerContext RequestContext = null;
                                                // MVC controllers get a ControllerContext built from
                                                // a fresh route lookup, which the view rendering
                                                // below also uses.
                                                if (ControllerObject is ControllerBase BaseController)
                                                {
                                                    RequestContext = new ControllerContext(OwinHttpContext, RouteTable.Routes.GetRouteData(OwinHttpContext), BaseController);
                                                    BaseController.ControllerContext = RequestContext;
                                                }
                                                else if (ControllerObject is ApiController ApiController)
                                                {
                                                    // Web API controllers get an HttpRequestMessage
                                                    // built from the OWIN request, with route values
                                                    // copied into Web API route data. Headers that the
                                                    // request header collection rejects, such as
                                                    // Content-Type, are stored on placeholder content
                                                    // instead.
                                                    var WebApiRouteData = new HttpRouteData(new System.Web.Http.Routing.HttpRoute(), new HttpRouteValueDictionary(RouteData.Values));
                                                    var request = new HttpRequestMessage(new HttpMethod(Context.Request.Method ?? "GET"), Context.Request.Uri);
                                                    foreach (var Header in Context.Request.Headers)
                                                    {
                                                        if (!request.Headers.TryAddWithoutValidation(Header.Key, Header.Value))
                                                        {
                                                            if (request.Content == null)
                                                            {
                                                                request.Content = new StringContent(String.Empty);
                                                            }

                                                            request.Content.Headers.TryAddWithoutValidation(Header.Key, Header.Value);
                                                        }
                                                    }

                                                    if (Context.Request.Body != null)
                                                    {
                                                        if (String.Equals(Context.Request.Method, "POST", StringComparison.OrdinalIgnoreCase) ||
                                                            String.Equals(Context.Request.Method, "PUT", StringComparison.OrdinalIgnoreCase)
                                                           )
                                                        {
                                                            if (request.Content == null)
                                                            {
                                                                request.Content = new StreamContent(Context.Request.Body);
                                                            }
                                                        }
                                                    }

                                                    // Configuration and route data are attached both to
                                                    // the request message and to the controller context,
                                                    // so Web API code inside the action can use them.
                                                    request.SetConfiguration(WebApiConfiguration);
                                                    request.SetRouteData(WebApiRouteData);
                                                    ApiController.Request = request;
                                                    ApiController.ControllerContext = new System.Web.Http.Controllers.HttpControllerContext(WebApiConfiguration, WebApiRouteData, request)
                                                    {
                                                        Controller = ApiController
                                                    };
                                                }

                                                // Invoke wraps an action's exception in
                                                // TargetInvocationException, so the inner exception
                                                // becomes the result. WriteObject then sends it as a
                                                // 500 Error payload instead of the request failing
                                                // with 500.1.
                                                try
                                                {
                                                    ActionResult = ActionMethodInfo.Invoke(ControllerObject, Arguments);
                                                }
                                                catch (Exception E)
                                                {
                                                    ActionResult = E.InnerException;
                                                }

                                                if (ActionResult is ViewResult View)
                                                {
                                                    // The view name, or the lowercased action when none
                                                    // is set, is tried against ViewTemplates, and the
                                                    // first existing path is used. UpdateServerError is
                                                    // added to the view data so every rendered view can
                                                    // show the server's error state.
                                                    var FullName = ViewTemplates.Select(X => string.Format(X, controller, string.IsNullOrEmpty(View.ViewName) ? action : View.ViewName, area)).Where(System.IO.File.Exists).FirstOrDefault();
                                                    View.ViewData.Add("UpdateServerError", UpdateServerConfiguration.ServerError);
                                                    View.View = new RazorView(RequestContext, FullName, null, false, new string[] { });

                                                    var ViewContext = new ViewContext(RequestContext, View.View, View.ViewData, View.TempData, sw);
                                                    // ViewData, including UpdateServerError, is copied
                                                    // into a RazorEngine DynamicViewBag because the
                                                    // template engine reads ViewBag values from that
                                                    // type.
                                                    var ViewBag = new DynamicViewBag();
                                                    foreach (var Item in View.ViewData)
                                                    {
                                                        ViewBag.AddValue(Item.Key, Item.Value);
                                                    }

                                                    // Set just before rendering so that template code on
                                                    // this thread can reach the MVC ViewContext; the
                                                    // finally block below clears it again.
                                                    MvcTemplateViewContext = ViewContext;

                                                    object SyncObject;
                                                    // The dictionary lock is held only long enough to
                                                    // find or create the per-template lock object.
                                                    lock (SyncObjectDict)
                                                    {
                                                        if (!SyncObjectDict.ContainsKey(FullName))
                                                            SyncObjectDict.Add(FullName, new object());
                                                        SyncObject = SyncObjectDict[FullName];
                                                    }
                                                    // RunCompile compiles the template on first use,
                                                    // keyed by its path, and then renders it into sw.
                                                    // Holding the per-template lock means two requests
                                                    // never compile or render the same template at the
                                                    // same time.
                                                    lock (SyncObject)
                                                    {
                                                        try
                                                        {
                                                            Engine.Razor.RunCompile(Engine.Razor.GetKey(FullName, ResolveType.Global), sw, View.Model?.GetType(), View.Model, ViewBag);
                                                        }
                                                        finally
                                                        {
                                                            MvcTemplateViewContext = null;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Every non-view result, including exceptions from
                                                    // the action, is serialized by WriteObject into the
                                                    // same writer.
                                                    WriteObject(Context, ActionResult, sw);
                                                }
                                            }
                                            else
                                            {
                                                Context.Response.StatusCode = 404;
                                                Context.Response.ReasonPhrase = "404.4 - not found";
                                                // 404.4: no action name, verb and parameter
                                                // combination could be bound for this request.
                                                await Callback();
                                            }
                                        }
                                        else
                                        {
                                            // Neither authorized nor anonymous, so the client is
                                            // asked to authenticate with NTLM and the action does
                                            // not run.
                                            Context.Authentication.Challenge("NTLM");
                                            Log.Info("Starting NTLM challenge");
                                        }
                                    }
                                    else
                                    {
                                        Context.Response.StatusCode = 404;
                                        Context.Response.ReasonPhrase = "404.1 - not found";
                                        await Callback();
                                    }//!if (type != null)...else
                                }
                                else
                                {
                                    Context.Response.StatusCode = 404;
                                    Context.Response.ReasonPhrase = "404.2 - not found";
                                    await Callback();
                                }
                            }
                            catch (Exception E)
                            {
                                // Errors while resolving or running an action end here with 500.1.
                                // Output already written to the response is not withdrawn.
                                Context.Response.StatusCode = 500;
                                Context.Response.ReasonPhrase = "500.1 - internal server error";
                                Log.Error("Handle: Sending 500.1 error.", E);
                            }
                        }//!using
                    }
                    else
                    {
                        Context.Response.StatusCode = 404;
                        Context.Response.ReasonPhrase = "404.3 - not found";
                        await Callback();
                    }
                }
            }
            catch (Exception E)
            {
                // Errors outside action handling, such as during authorization, bundle generation
                // or file serving, end here with 500.2.
                Context.Response.StatusCode = 500;
                Context.Response.ReasonPhrase = "500.2 - internal server error";
                Log.Error("Handle: Sending 500.2 error.", E);
            }
        }

        /// <summary>
        /// Returns true when the controller type, or the first public instance method whose name
        /// matches actionName ignoring case, carries the Web API AllowAnonymousAttribute. Inherited
        /// attributes count. Only that first overload is checked, and the MVC attribute of the same
        /// name is not recognized.
        /// </summary>
        private static bool IsAnonymousAllowed(Type controllerType, string actionName)
        {
            // Prüfe auf AllowAnonymousAttribute auf Klassenebene
            if (controllerType.GetCustomAttributes(typeof(System.Web.Http.AllowAnonymousAttribute), true).Any())
            {
                return true;
            }

            // Prüfe auf AllowAnonymousAttribute auf Methodenebene
            var actionMethod = controllerType.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                                              .FirstOrDefault(m => string.Equals(m.Name, actionName, StringComparison.OrdinalIgnoreCase));

            if (actionMethod != null && actionMethod.GetCustomAttributes(typeof(System.Web.Http.AllowAnonymousAttribute), true).Any())
            {
                return true;
            }

            return false;
        }
    }
}
