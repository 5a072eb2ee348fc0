// Stands in for RazorEngine.Templating.TemplateBase<T>: the base of every compiled template.
using System;
using System.Collections.Generic;
using System.IO;
using RazorEngine.Text;

namespace RazorEngine.Templating
{
    internal interface ITemplateRun
    {
        string Layout { get; }
        string Run(object Model, DynamicViewBag ViewBag, IEncodedStringFactory Factory, ITemplateRun Child, string Body);
        string RenderOwnSection(string Name, bool Required);
    }

    public abstract class TemplateBase<T> : ITemplateRun
    {
        private readonly Dictionary<string, Action> Sections = new Dictionary<string, Action>();
        private TextWriter Output;
        private IEncodedStringFactory Factory;
        private ITemplateRun Child;
        private string Body;

        public T Model { get; set; }
        public dynamic ViewBag { get; private set; }
        public string Layout { get; set; }

        public virtual void Execute()
        {
        }

        public void Write(object Value)
        {
            WriteTo(Output, Value);
        }

        public void WriteLiteral(string Literal)
        {
            WriteLiteralTo(Output, Literal);
        }

        public void WriteTo(TextWriter Writer, object Value)
        {
            Writer.Write((Value as IEncodedString ?? Factory.CreateEncodedString(Value)).ToEncodedString());
        }

        public void WriteLiteralTo(TextWriter Writer, string Literal)
        {
            Writer.Write(Literal);
        }

        // WriteAttribute and ResolveUrl are called by the code Razor generates for attributes holding code
        // or "~/" paths. Each value is Tuple.Create(Tuple.Create(Prefix, Position), Tuple.Create(Value,
        // Position), IsLiteral); null and false values drop out, true writes the attribute's name.
        public void WriteAttribute(string Name, Tuple<string, int> Prefix, Tuple<string, int> Suffix, params object[] Values)
        {
            bool Wrote = false;
            foreach (dynamic Value in Values)
            {
                object Content = Value.Item2.Item1;
                if (Content == null || Content as bool? == false)
                {
                    continue;
                }
                Output.Write(Wrote ? (string)Value.Item1.Item1 : Prefix.Item1);
                Wrote = true;
                if (Content is bool || Value.Item3)
                {
                    Output.Write(Content is bool ? Name : Content);
                }
                else
                {
                    Write(Content);
                }
            }
            if (Wrote)
            {
                Output.Write(Suffix.Item1);
            }
        }

        public string ResolveUrl(string Path)
        {
            return Path.StartsWith("~") ? Path.Substring(1) : Path;
        }

        public void DefineSection(string Name, Action Action)
        {
            Sections[Name] = Action;
        }

        public IEncodedString RenderBody()
        {
            return new RawString { Value = Body };
        }

        // "required" stays lower-case: layouts call RenderSection("Scripts", required: false).
        public IEncodedString RenderSection(string Name, bool required = true)
        {
            return new RawString { Value = Child?.RenderOwnSection(Name, required) };
        }

        string ITemplateRun.Run(object Model, DynamicViewBag ViewBag, IEncodedStringFactory Factory, ITemplateRun Child, string Body)
        {
            this.Model = (T)Model;
            this.ViewBag = ViewBag;
            this.Factory = Factory;
            this.Child = Child;
            this.Body = Body;
            Output = new StringWriter();
            Execute();
            return Output.ToString();
        }

        string ITemplateRun.RenderOwnSection(string Name, bool Required)
        {
            if (!Sections.TryGetValue(Name, out var Section))
            {
                return Required ? throw new InvalidOperationException("Section '" + Name + "' is not defined.") : (string)null;
            }
            var Saved = Output;
            Output = new StringWriter();
            Section();
            string Content = Output.ToString();
            Output = Saved;
            return Content;
        }

        private class RawString : IEncodedString
        {
            public string Value;

            public string ToEncodedString()
            {
                return Value ?? string.Empty;
            }
        }
    }
}
