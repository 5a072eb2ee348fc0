// Stands in for RazorEngine's IRazorEngineService and RazorEngineService: System.Web.Razor turns a
// template into C#, CodeDom's CSharpCodeProvider compiles it, compiled types are cached.
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Razor;
using System.Web.Razor.Generator;
using Microsoft.CSharp;
using RazorEngine.Configuration;

namespace RazorEngine.Templating
{
    public interface IRazorEngineService
    {
        ITemplateKey GetKey(string Name, ResolveType ResolveType = ResolveType.Global, ITemplateKey Context = null);
        void RunCompile(ITemplateKey Key, TextWriter Writer, Type ModelType = null, object Model = null, DynamicViewBag ViewBag = null);
    }

    public static class RazorEngineService
    {
        public static IRazorEngineService Create(TemplateServiceConfiguration Config)
        {
            return new Service(Config);
        }

        private class Service : IRazorEngineService
        {
            private readonly TemplateServiceConfiguration Config;
            private readonly ConcurrentDictionary<string, Type> Compiled = new ConcurrentDictionary<string, Type>();

            public Service(TemplateServiceConfiguration Config)
            {
                this.Config = Config;
            }

            public ITemplateKey GetKey(string Name, ResolveType ResolveType = ResolveType.Global, ITemplateKey Context = null)
            {
                return Config.TemplateManager.GetKey(Name, ResolveType, Context);
            }

            public void RunCompile(ITemplateKey Key, TextWriter Writer, Type ModelType = null, object Model = null, DynamicViewBag ViewBag = null)
            {
                ViewBag = ViewBag ?? new DynamicViewBag();
                var Template = Create(Key, ModelType);
                var Output = Template.Run(Model, ViewBag, Config.EncodedStringFactory, null, null);
                while (!string.IsNullOrEmpty(Template.Layout))
                {
                    var Layout = Create(GetKey(Template.Layout, ResolveType.Layout, Key), ModelType);
                    Output = Layout.Run(Model, ViewBag, Config.EncodedStringFactory, Template, Output);
                    Template = Layout;
                }
                Writer.Write(Output);
            }

            private ITemplateRun Create(ITemplateKey Key, Type ModelType)
            {
                // The cache key is the template name and model type only; the resolve type and the
                // context key do not take part in it.
                var Type = Compiled.GetOrAdd(Key.Name + "|" + ModelType?.AssemblyQualifiedName, CacheKey => Compile(Key.Name, Config.TemplateManager.Resolve(Key).Template, ModelType));
                return (ITemplateRun)Activator.CreateInstance(Type);
            }

            private Type Compile(string Name, string Source, Type ModelType)
            {
                var BaseType = Config.BaseTemplateType ?? typeof(TemplateBase<>);
                var Host = new RazorEngineHost(new CSharpRazorCodeLanguage())
                {
                    DefaultBaseClass = CSharpName(IsNameable(ModelType) ? BaseType.MakeGenericType(ModelType) : BaseType),
                    DefaultClassName = "Template_" + Guid.NewGuid().ToString("N"),
                    DefaultNamespace = "CompiledRazorTemplates.Dynamic",
                    GeneratedClassContext = new GeneratedClassContext("Execute", "Write", "WriteLiteral", "WriteTo", "WriteLiteralTo", null, "DefineSection")
                    {
                        ResolveUrlMethodName = "ResolveUrl"
                    }
                };
                Host.NamespaceImports.Add("System");
                Host.NamespaceImports.Add("System.Collections.Generic");
                Host.NamespaceImports.Add("System.Linq");
                // MVC's "@model Type" line is dropped: the model type is the one RunCompile is given.
                Source = Regex.Replace(Source, @"^[ \t]*@model\b.*$", "", RegexOptions.Multiline);
                var Results = new RazorTemplateEngine(Host).GenerateCode(new StringReader(Source));
                if (!Results.Success)
                {
                    // RazorEngine throws TemplateParsingException here; this stub throws
                    // InvalidOperationException, carrying the parser errors in the message.
                    throw new InvalidOperationException("Template '" + Name + "' could not be parsed:\n" + string.Join("\n", Results.ParserErrors.Select(E => E.Location + ": " + E.Message)));
                }

                using (var Provider = new CSharpCodeProvider())
                {
                    // Config.Debug is never read, so no debug sources or symbols are kept, unlike
                    // RazorEngine with Debug set.
                    var Parameters = new CompilerParameters { GenerateInMemory = true };
                    var Locations = AppDomain.CurrentDomain.GetAssemblies().Where(A => !A.IsDynamic && !string.IsNullOrEmpty(A.Location)).Select(A => A.Location)
                        .Concat(new[] { typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly.Location, typeof(Enumerable).Assembly.Location });
                    Parameters.ReferencedAssemblies.AddRange(Locations.Distinct().ToArray());
                    var Result = Provider.CompileAssemblyFromDom(Parameters, Results.GeneratedCode);
                    var Errors = Result.Errors.Cast<CompilerError>().Where(E => !E.IsWarning).ToList();
                    if (Errors.Count > 0)
                    {
                        // RazorEngine throws TemplateCompilationException here; this stub throws
                        // InvalidOperationException, listing only the errors, not the warnings.
                        throw new InvalidOperationException("Template '" + Name + "' failed to compile:\n" + string.Join("\n", Errors.Select(E => "(" + E.Line + "," + E.Column + ") " + E.ErrorNumber + ": " + E.ErrorText)));
                    }
                    return Result.CompiledAssembly.GetType(Host.DefaultNamespace + "." + Host.DefaultClassName);
                }
            }

            private static bool IsNameable(Type Type)
            {
                return Type != null && Type.IsVisible && !Type.Assembly.IsDynamic && (!Type.IsGenericType || Type.GetGenericArguments().All(IsNameable));
            }

            private static string CSharpName(Type Type)
            {
                if (Type.IsGenericParameter)
                {
                    return "dynamic";
                }
                if (Type.IsArray)
                {
                    return CSharpName(Type.GetElementType()) + "[" + new string(',', Type.GetArrayRank() - 1) + "]";
                }
                string Name = (Type.IsNested ? CSharpName(Type.DeclaringType) + "." : "global::" + (Type.Namespace == null ? "" : Type.Namespace + ".")) + Type.Name.Split('`')[0];
                return Type.IsGenericType ? Name + "<" + string.Join(", ", Type.GetGenericArguments().Select(CSharpName)) + ">" : Name;
            }
        }
    }
}
