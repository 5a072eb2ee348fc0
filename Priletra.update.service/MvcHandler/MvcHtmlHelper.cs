/*
 * Extends the generic MVC HTML helper with instance methods named like the built-in helper
 * extensions; since C# binds instance members before extension methods, calls by these names on a
 * helper of this type resolve here. Most members forward unchanged to the static
 * System.Web.Mvc.Html extension classes, passing this helper as the first argument. The Display,
 * DisplayFor and DisplayForModel overloads are routed to GetDisplayFor instead. It picks a Razor
 * file from the shared MvcHandler.DisplayTemplates patterns, renders it through RazorEngine with a
 * copy of the view data, and handles collections item by item. During a render the shared
 * MvcHandler.MvcTemplateViewContext is replaced by a context built for that template and restored
 * afterwards.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc.Html;

namespace Priletra.update.service.MvcHandler
{
  /// <summary>
  /// TModel is the view model type. Members taking lambda expressions are typed against it, and the
  /// Display family uses it to choose the template name when the model is not typed as object.
  /// </summary>
  public class MvcHtmlHelper<TModel> : System.Web.Mvc.HtmlHelper<TModel>
  {
    /// <summary>
    /// Both constructors only pass their arguments to the base helper. This one takes an explicit
    /// route collection, which the link, form and child-action helpers use when generating URLs.
    /// </summary>
    public MvcHtmlHelper(System.Web.Mvc.ViewContext ViewContext, System.Web.Mvc.IViewDataContainer ViewDataContainer, System.Web.Routing.RouteCollection RouteCollection) : base(ViewContext, ViewDataContainer, RouteCollection)
    {
    }
    /// <summary>
    /// Without a route collection, the base helper uses the application's global route table.
    /// </summary>
    public MvcHtmlHelper(System.Web.Mvc.ViewContext ViewContext, System.Web.Mvc.IViewDataContainer ViewDataContainer) : base(ViewContext, ViewDataContainer)
    {
    }
    /// <summary>
    /// RenderAction overloads run a child action and write its output straight to the view's
    /// writer, returning nothing. The Action overloads below return the same output as a string
    /// instead. Overloads without a controller name target the current controller.
    /// </summary>
    public void RenderAction(string ActionName)
    {
      ChildActionExtensions.RenderAction(this, ActionName);
    }
    /// <summary>
    /// Route values given as an anonymous object are read property by property into route values.
    /// The RouteValueDictionary overloads take them as given.
    /// </summary>
    public void RenderAction(string ActionName, object RouteValues)
    {
      ChildActionExtensions.RenderAction(this, ActionName, RouteValues);
    }
    public void RenderAction(string ActionName, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      ChildActionExtensions.RenderAction(this, ActionName, RouteValues);
    }
    /// <summary>
    /// A string second argument binds to the controller-name overload, not to route values, so pass
    /// route values as an object or dictionary.
    /// </summary>
    public void RenderAction(string ActionName, string ControllerName)
    {
      ChildActionExtensions.RenderAction(this, ActionName, ControllerName);
    }
    public void RenderAction(string ActionName, string ControllerName, object RouteValues)
    {
      ChildActionExtensions.RenderAction(this, ActionName, ControllerName, RouteValues);
    }
    public void RenderAction(string ActionName, string ControllerName, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      ChildActionExtensions.RenderAction(this, ActionName, ControllerName, RouteValues);
    }
    /// <summary>
    /// Action runs the child action and returns its rendered output as an HTML string, so nothing
    /// reaches the page until the caller emits the result.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Action(string ActionName)
    {
      return ChildActionExtensions.Action(this, ActionName);
    }
    public System.Web.Mvc.MvcHtmlString Action(string ActionName, object RouteValues)
    {
      return ChildActionExtensions.Action(this, ActionName, RouteValues);
    }
    public System.Web.Mvc.MvcHtmlString Action(string ActionName, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return ChildActionExtensions.Action(this, ActionName, RouteValues);
    }
    public System.Web.Mvc.MvcHtmlString Action(string ActionName, string ControllerName)
    {
      return ChildActionExtensions.Action(this, ActionName, ControllerName);
    }
    public System.Web.Mvc.MvcHtmlString Action(string ActionName, string ControllerName, object RouteValues)
    {
      return ChildActionExtensions.Action(this, ActionName, ControllerName, RouteValues);
    }
    public System.Web.Mvc.MvcHtmlString Action(string ActionName, string ControllerName, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return ChildActionExtensions.Action(this, ActionName, ControllerName, RouteValues);
    }
    /// <summary>
    /// Central renderer for the Display overloads. Obj is the value to show, and ObjType is its
    /// declared type when known; if ObjType is null, Obj's runtime type is used. OrigTemplateName
    /// is an optional explicit template name, and AdditionalViewData holds extra entries merged
    /// over the current view data. The result is the output of the first matching template file, or
    /// the joined per-item output for collections. A FileNotFoundException is thrown when neither
    /// applies.
    /// </summary>
    private System.Web.Mvc.MvcHtmlString GetDisplayFor(object Obj, System.Type ObjType, string OrigTemplateName, object AdditionalViewData)
    {
      // Area and controller come from the current route and are lower-cased. A missing route value
      // gives null here, which string.Format later renders as empty text in the path.
      string lstrArea = this.ViewContext.RouteData.Values["area"]?.ToString().ToLower();
      string lstrController = this.ViewContext.RouteData.Values["controller"]?.ToString().ToLower();
      // An explicit, non-blank template name wins; otherwise the short type name without namespace
      // is used. For example, a List<Order> value gives "List`1" and an Order[] gives "Order[]".
      // With no template name, no ObjType and a null Obj, the name stays null.
      string templateName = !string.IsNullOrWhiteSpace(OrigTemplateName) ? OrigTemplateName : (ObjType ?? Obj?.GetType())?.Name;

      // Each pattern is formatted with {0} as the controller, {1} as the template name and {2} as
      // the area, and the first path that exists on disk is taken, so pattern order sets priority.
      // For a pattern such as "Views/{0}/DisplayTemplates/{1}.cshtml", controller home and an
      // Order value would give Views/home/DisplayTemplates/Order.cshtml. File.Exists returns false
      // instead of throwing for malformed or inaccessible paths.
      string lstrRazorTemplate = MvcHandler.DisplayTemplates.Select(X => string.Format(X, lstrController, templateName, lstrArea)).FirstOrDefault(System.IO.File.Exists);
      // A template match is checked before collection handling, so a file named after a collection
      // type renders the whole collection in one template.
      if (!string.IsNullOrWhiteSpace(lstrRazorTemplate))
      {
        // Two copies of the view data are built. The ViewDataDictionary goes to the MVC view
        // context swapped in below, and the DynamicViewBag is handed to RazorEngine as the
        // template's ViewBag. Only entries are copied; the new dictionary's Model property is not
        // set, because the template receives its model through RunCompile.
        System.Web.Mvc.ViewDataDictionary lobjNewViewData = new System.Web.Mvc.ViewDataDictionary();
        RazorEngine.Templating.DynamicViewBag lobjNewViewBag = new RazorEngine.Templating.DynamicViewBag();
        lobjNewViewBag.AddDictionary(this.ViewData);
        // The fresh dictionary starts empty and the source keys are unique, so Add cannot meet a
        // duplicate key in this loop.
        foreach (System.Collections.Generic.KeyValuePair<string, object> kvpV in this.ViewData)
        {
          lobjNewViewData.Add(kvpV);
        }

        // Additional data is layered over the copy. On a shared key, the indexer assignment makes
        // the additional value replace the inherited one in the view data dictionary.
        if (AdditionalViewData != null)
        {
          // Any IDictionary<string, object>, such as a RouteValueDictionary or ViewDataDictionary,
          // is merged key by key. Any other object has its public properties turned into entries.
          if (AdditionalViewData is System.Collections.Generic.IDictionary<string, object> new_View_Data)
          {
            lobjNewViewBag.AddDictionary(new_View_Data);

            foreach (System.Collections.Generic.KeyValuePair<string, object> kvpV in new_View_Data)
            {
              lobjNewViewData[kvpV.Key] = kvpV.Value;
            }
          }
          else
          {
            // For an anonymous object like new { Title = "x", Page = 2 }, this adds the entries
            // Title and Page. GetProperties returns public instance and static properties. An
            // indexed property would make GetValue throw, because no index arguments are supplied.
            foreach (System.Reflection.PropertyInfo piP in AdditionalViewData.GetType().GetProperties())
            {
              object oV = piP.GetValue(AdditionalViewData);
              lobjNewViewBag.AddValue(piP.Name, oV);
              lobjNewViewData[piP.Name] = oV;
            }
          }
        }

        // Output is collected in memory rather than written to the response, so it can be returned
        // as an MvcHtmlString and placed inside an outer template's output.
        System.Text.StringBuilder lobjSB = new System.Text.StringBuilder();
        using (System.IO.TextWriter lobjTextWriter = new System.IO.StringWriter(lobjSB))
        {
          // The current shared context is saved so it can be restored in finally. It must already
          // be set: its request context, controller and TempData seed the replacement, and a null
          // value fails on the next line.
          System.Web.Mvc.ViewContext lobjOrigContext = MvcHandler.MvcTemplateViewContext;
          System.Web.Mvc.ControllerContext lobjNewController = new System.Web.Mvc.ControllerContext(lobjOrigContext.RequestContext, lobjOrigContext.Controller);
          // The replacement context holds a RazorView for the chosen file, the merged view data
          // and the same string writer. Anything reading MvcHandler.MvcTemplateViewContext during
          // the render therefore sees this template's data and writes into this buffer.
          MvcHandler.MvcTemplateViewContext = new System.Web.Mvc.ViewContext(lobjNewController, new System.Web.Mvc.RazorView(lobjNewController, lstrRazorTemplate, null, false, new string[] { }), lobjNewViewData, lobjOrigContext.TempData, lobjTextWriter);

          // RunCompile compiles the template under a key derived from its path, reusing a cached
          // compilation for the same key. It then renders with the declared type, or else the
          // runtime type, as model type, the value as model and the merged bag as ViewBag.
          try
          {
            RazorEngine.Engine.Razor.RunCompile(RazorEngine.Engine.Razor.GetKey(lstrRazorTemplate), lobjTextWriter, ObjType ?? Obj?.GetType(), Obj, lobjNewViewBag);
          }
          finally
          {
            // Restoring in finally keeps the shared context correct even when compiling or
            // rendering throws. Nested GetDisplayFor calls each restore their own predecessor, so
            // contexts unwind like a stack.
            MvcHandler.MvcTemplateViewContext = lobjOrigContext;
          }
        }

        // The buffer holds raw template output, and wrapping it as MvcHtmlString stops Razor from
        // encoding it again.
        return new System.Web.Mvc.MvcHtmlString(lobjSB.ToString());
      }
      else if ((ObjType ?? Obj?.GetType() ?? typeof(object)).IsArray || typeof(System.Collections.Generic.IEnumerable<object>).IsAssignableFrom(ObjType ?? Obj?.GetType() ?? typeof(object)))
      {
        // This branch is reached only when no template file exists. It covers arrays and anything
        // assignable to IEnumerable<object>. Because variance applies only to reference-type
        // elements, a List<string> qualifies, but a List<int> or a string (an IEnumerable<char>)
        // does not and falls through to the exception.
        System.Text.StringBuilder lobjSB = new System.Text.StringBuilder();

        // The element type is the first generic argument of the declared type, so a List<Order>
        // gives Order. Arrays are not generic types, so for Order[] it stays null and each
        // element's runtime type is used.
        Type lobjArrItemType = (ObjType != null && ObjType.IsGenericType) ? ObjType.GenericTypeArguments[0] : null;

        // A null collection skips the loop and yields an empty HTML string.
        if (Obj is System.Collections.IEnumerable objEnum)
        {
          foreach (object oV in objEnum)
          {
            // Each element recurses with the same template name and additional data, so an
            // explicit template applies to every item, and outputs are joined with line breaks. A
            // null element still finds a template through the declared element type and is passed
            // as a null model. In an array with no template name, a null element leaves the name
            // null and usually ends in the exception.
            lobjSB.AppendLine(this.GetDisplayFor(oV, lobjArrItemType, OrigTemplateName, AdditionalViewData).ToHtmlString());
          }
        }

        return new System.Web.Mvc.MvcHtmlString(lobjSB.ToString());
      }
      else
      {
        // Neither a template nor a collection applies. The exception carries the looked-up
        // template name, which may be null, as its FileName.
        throw new System.IO.FileNotFoundException("Template nicht gefunden!", templateName);
      }
    }
    /// <summary>
    /// Routes through the four-argument overload, so a null or blank expression renders the model
    /// itself and any other value names one property.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Display(string Expression)
    {
      return this.Display(Expression, null, null, null);
    }
    /// <summary>
    /// The DisplayForModel overloads differ only in which arguments they fill, and every one
    /// reaches the three-argument form. A string argument binds to the template-name overload, and
    /// any other object to the additional-data one.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DisplayForModel(string TemplateName, object AdditionalViewData)
    {
      return this.DisplayForModel(TemplateName, null, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString DisplayForModel(string TemplateName)
    {
      return this.DisplayForModel(TemplateName, null, null);
    }
    public System.Web.Mvc.MvcHtmlString DisplayForModel(object AdditionalViewData)
    {
      return this.DisplayForModel(null, null, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString DisplayForModel()
    {
      return this.DisplayForModel(null, null, null);
    }
    /// <summary>
    /// The lambda is compiled on every call and run against ViewData.Model, so an expression that
    /// dereferences a null model throws a NullReferenceException. The template is found by the
    /// expression's declared return type, not the value's runtime type. For m =&gt; m.Items typed
    /// IEnumerable&lt;Order&gt;, the name is "IEnumerable`1", and a missing template leads to
    /// collection handling with Order as element type.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DisplayFor<TValue>(Expression<Func<TModel, TValue>> Expression, string TemplateName, string HtmlFieldName, object AdditionalViewData)
    {
      return this.GetDisplayFor(Expression.Compile().Invoke(this.ViewData.Model), Expression.ReturnType, TemplateName, AdditionalViewData);
    }
    /// <summary>
    /// The DisplayFor overloads below only set missing arguments to null and forward to the
    /// four-argument version above.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DisplayFor<TValue>(Expression<Func<TModel, TValue>> Expression, string TemplateName, string HtmlFieldName)
    {
      return this.DisplayFor(Expression, TemplateName, HtmlFieldName, null);
    }
    public System.Web.Mvc.MvcHtmlString DisplayFor<TValue>(Expression<Func<TModel, TValue>> Expression, string TemplateName, object AdditionalViewData)
    {
      return this.DisplayFor(Expression, TemplateName, null, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString DisplayFor<TValue>(Expression<Func<TModel, TValue>> Expression, string TemplateName)
    {
      return this.DisplayFor(Expression, TemplateName, null, null);
    }
    public System.Web.Mvc.MvcHtmlString DisplayFor<TValue>(Expression<Func<TModel, TValue>> Expression, object AdditionalViewData)
    {
      return this.DisplayFor(Expression, null, null, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString DisplayFor<TValue>(Expression<Func<TModel, TValue>> Expression)
    {
      return this.DisplayFor(Expression, null, null, null);
    }
    /// <summary>
    /// A null or blank expression delegates to DisplayForModel. Otherwise the expression must be a
    /// single property name, matched case-sensitively by reflection. Dotted paths such as
    /// Address.City find nothing and raise InvalidExpressionException with the expression as its
    /// message.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Display(string Expression, string TemplateName, string HtmlFieldName, object AdditionalViewData)
    {
      if (string.IsNullOrWhiteSpace(Expression))
      {
        return this.DisplayForModel(TemplateName, HtmlFieldName, AdditionalViewData);
      }
      else
      {
        // When TModel is object and the model is not null, the model's runtime type is searched,
        // so loosely typed views still find properties; otherwise TModel is searched. If TModel is
        // object and the model is null, only object itself is searched, which has no properties.
        System.Reflection.PropertyInfo lobjPI = ((typeof(TModel) == typeof(object) && this.ViewData.Model!=null) ? this.ViewData.Model.GetType() : typeof(TModel)).GetProperty(Expression);

        if (lobjPI != null)
        {
          // The property's declared type drives template lookup. Reading an instance property
          // through reflection on a null model throws a TargetException.
          return this.GetDisplayFor(lobjPI.GetValue(this.ViewData.Model), lobjPI.PropertyType, TemplateName, AdditionalViewData);
        }
        else
        {
          throw new System.Data.InvalidExpressionException(Expression);
        }
      }
    }
    /// <summary>
    /// These overloads fill missing arguments with null. Display(expr, "Name") binds to the
    /// template-name overload, while a non-string second argument becomes additional view data.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Display(string Expression, string TemplateName, string HtmlFieldName)
    {
      return this.Display(Expression, TemplateName, HtmlFieldName, null);
    }
    public System.Web.Mvc.MvcHtmlString Display(string Expression, string TemplateName, object AdditionalViewData)
    {
      return this.Display(Expression, TemplateName, null, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString Display(string Expression, string TemplateName)
    {
      return this.Display(Expression, TemplateName, null, null);
    }
    public System.Web.Mvc.MvcHtmlString Display(string Expression, object AdditionalViewData)
    {
      return this.Display(Expression, null, null, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString DisplayForModel(string TemplateName, string HtmlFieldName)
    {
      return this.DisplayForModel(TemplateName, HtmlFieldName, null);
    }
    /// <summary>
    /// Renders ViewData.Model with the same type rule as Display: the runtime type when TModel is
    /// object and the model is not null, otherwise TModel. A null model with a concrete TModel
    /// still looks up the template named after TModel and passes null as the model.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DisplayForModel(string TemplateName, string HtmlFieldName, object AdditionalViewData)
    {
      return this.GetDisplayFor(this.ViewData.Model, (typeof(TModel) == typeof(object) && this.ViewData.Model != null) ? this.ViewData.Model.GetType() : typeof(TModel), TemplateName, AdditionalViewData);
    }
    /// <summary>
    /// DisplayName, DisplayText and the Editor family forward to the built-in MVC helpers. They use
    /// MVC's own metadata and template search, not the MvcHandler.DisplayTemplates lookup above.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DisplayName(string Expression)
    {
      return DisplayNameExtensions.DisplayName(this, Expression);
    }
    /// <summary>
    /// The name comes from metadata for the expression, such as a Display attribute, and otherwise
    /// from the property name.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DisplayNameFor<TValue>(System.Linq.Expressions.Expression<Func<TModel, TValue>> Expression)
    {
      return DisplayNameExtensions.DisplayNameFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString DisplayNameForModel()
    {
      return DisplayNameExtensions.DisplayNameForModel(this);
    }
    /// <summary>
    /// DisplayText returns the value's display text from metadata without running any template.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DisplayText(string Name)
    {
      return DisplayTextExtensions.DisplayText(this, Name);
    }
    public System.Web.Mvc.MvcHtmlString DisplayTextFor<TValue>(System.Linq.Expressions.Expression<Func<TModel, TValue>> Expression)
    {
      return DisplayTextExtensions.DisplayTextFor(this, Expression);
    }
    /// <summary>
    /// Editor helpers use MVC's editor template search. Their additional view data goes into MVC's
    /// template view data, not a RazorEngine bag as in GetDisplayFor.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Editor(string Expression)
    {
      return EditorExtensions.Editor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString EditorForModel(string TemplateName, object AdditionalViewData)
    {
      return EditorExtensions.EditorForModel(this, TemplateName, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString EditorForModel(string TemplateName)
    {
      return EditorExtensions.EditorForModel(this, TemplateName);
    }
    public System.Web.Mvc.MvcHtmlString EditorForModel(object AdditionalViewData)
    {
      return EditorExtensions.EditorForModel(this, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString EditorForModel()
    {
      return EditorExtensions.EditorForModel(this);
    }
    /// <summary>
    /// HtmlFieldName here replaces the field name MVC derives from the expression, which changes
    /// the names of posted inputs.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString EditorFor<TValue>(System.Linq.Expressions.Expression<Func<TModel, TValue>> Expression, string TemplateName, string HtmlFieldName, object AdditionalViewData)
    {
      return EditorExtensions.EditorFor(this, Expression, TemplateName, HtmlFieldName, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString EditorFor<TValue>(System.Linq.Expressions.Expression<Func<TModel, TValue>> Expression, string TemplateName, string HtmlFieldName)
    {
      return EditorExtensions.EditorFor(this, Expression, TemplateName, HtmlFieldName);
    }
    public System.Web.Mvc.MvcHtmlString EditorFor<TValue>(System.Linq.Expressions.Expression<Func<TModel, TValue>> Expression, string TemplateName, object AdditionalViewData)
    {
      return EditorExtensions.EditorFor(this, Expression, TemplateName, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString EditorFor<TValue>(System.Linq.Expressions.Expression<Func<TModel, TValue>> Expression, string TemplateName)
    {
      return EditorExtensions.EditorFor(this, Expression, TemplateName);
    }
    public System.Web.Mvc.MvcHtmlString EditorFor<TValue>(System.Linq.Expressions.Expression<Func<TModel, TValue>> Expression, object AdditionalViewData)
    {
      return EditorExtensions.EditorFor(this, Expression, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString EditorFor<TValue>(System.Linq.Expressions.Expression<Func<TModel, TValue>> Expression)
    {
      return EditorExtensions.EditorFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString Editor(string Expression, string TemplateName, string HtmlFieldName, object AdditionalViewData)
    {
      return EditorExtensions.Editor(this, Expression, TemplateName, HtmlFieldName, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString Editor(string Expression, string TemplateName, string HtmlFieldName)
    {
      return EditorExtensions.Editor(this, Expression, TemplateName, HtmlFieldName);
    }
    public System.Web.Mvc.MvcHtmlString Editor(string Expression, string TemplateName, object AdditionalViewData)
    {
      return EditorExtensions.Editor(this, Expression, TemplateName, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString Editor(string Expression, string TemplateName)
    {
      return EditorExtensions.Editor(this, Expression, TemplateName);
    }
    public System.Web.Mvc.MvcHtmlString Editor(string Expression, object AdditionalViewData)
    {
      return EditorExtensions.Editor(this, Expression, AdditionalViewData);
    }
    public System.Web.Mvc.MvcHtmlString EditorForModel(string TemplateName, string HtmlFieldName)
    {
      return EditorExtensions.EditorForModel(this, TemplateName, HtmlFieldName);
    }
    public System.Web.Mvc.MvcHtmlString EditorForModel(string TemplateName, string HtmlFieldName, object AdditionalViewData)
    {
      return EditorExtensions.EditorForModel(this, TemplateName, HtmlFieldName, AdditionalViewData);
    }
    /// <summary>
    /// Writes the closing form tag for a form opened by a BeginForm overload. Disposing the
    /// returned MvcForm also ends the form, so a form should be closed in only one of these ways.
    /// </summary>
    public void EndForm()
    {
      FormExtensions.EndForm(this);
    }
    /// <summary>
    /// BeginRouteForm overloads build the form's action URL from a named route or from route values
    /// instead of action and controller names. The returned MvcForm is usually disposed with using
    /// to close the form.
    /// </summary>
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, object RouteValues, System.Web.Mvc.FormMethod Method, object HtmlAttributes)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, RouteValues, Method, HtmlAttributes);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, System.Web.Mvc.FormMethod Method, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, Method, HtmlAttributes);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, System.Web.Mvc.FormMethod Method, object HtmlAttributes)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, Method, HtmlAttributes);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, System.Web.Routing.RouteValueDictionary RouteValues, System.Web.Mvc.FormMethod Method)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, RouteValues, Method);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, object RouteValues, System.Web.Mvc.FormMethod Method)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, RouteValues, Method);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, System.Web.Mvc.FormMethod Method)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, Method);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, RouteValues);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, object RouteValues)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, RouteValues);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName)
    {
      return FormExtensions.BeginRouteForm(this, RouteName);
    }
    /// <summary>
    /// The RouteValueDictionary and object overloads take no route name, so MVC picks the first
    /// route that matches the values.
    /// </summary>
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return FormExtensions.BeginRouteForm(this, RouteValues);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(object RouteValues)
    {
      return FormExtensions.BeginRouteForm(this, RouteValues);
    }
    /// <summary>
    /// BeginForm overloads target an action and controller. FormMethod sets the method attribute,
    /// and HtmlAttributes adds attributes to the form tag.
    /// </summary>
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, System.Web.Routing.RouteValueDictionary RouteValues, System.Web.Mvc.FormMethod Method, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, RouteValues, Method, HtmlAttributes);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, object RouteValues, System.Web.Mvc.FormMethod Method, object HtmlAttributes)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, RouteValues, Method, HtmlAttributes);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, System.Web.Mvc.FormMethod Method, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, Method, HtmlAttributes);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, System.Web.Mvc.FormMethod Method, object HtmlAttributes)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, Method, HtmlAttributes);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, System.Web.Routing.RouteValueDictionary RouteValues, System.Web.Mvc.FormMethod Method)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, RouteValues, Method);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, object RouteValues, System.Web.Mvc.FormMethod Method)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, RouteValues, Method);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, System.Web.Mvc.FormMethod Method)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, Method);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, RouteValues);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName, object RouteValues)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName, RouteValues);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(string ActionName, string ControllerName)
    {
      return FormExtensions.BeginForm(this, ActionName, ControllerName);
    }
    public System.Web.Mvc.Html.MvcForm BeginForm(System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return FormExtensions.BeginForm(this, RouteValues);
    }
    /// <summary>
    /// Passing empty strings for action and controller binds this call to the (action, controller,
    /// object route values) overload instead of the overload taking route values alone.
    /// </summary>
    public System.Web.Mvc.Html.MvcForm BeginForm(object RouteValues)
    {
      return FormExtensions.BeginForm(this, "", "", RouteValues);
    }
    public System.Web.Mvc.Html.MvcForm BeginRouteForm(string RouteName, System.Web.Routing.RouteValueDictionary RouteValues, System.Web.Mvc.FormMethod Method, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return FormExtensions.BeginRouteForm(this, RouteName, RouteValues, Method, HtmlAttributes);
    }
    /// <summary>
    /// The cast selects the RouteValueDictionary overload for the null argument. With no action or
    /// controller given, MVC generates the URL from the current ones.
    /// </summary>
    public System.Web.Mvc.Html.MvcForm BeginForm()
    {
      return FormExtensions.BeginForm(this, (System.Web.Routing.RouteValueDictionary)null);
    }
    /// <summary>
    /// CheckBox helpers also emit a hidden input with the value false, so an unchecked box still
    /// posts a value for binding.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString CheckBox(string Name)
    {
      return InputExtensions.CheckBox(this, Name);
    }
    /// <summary>
    /// With no IsChecked argument, MVC checks the button when the named model value equals Value.
    /// The IsChecked overloads set the state explicitly.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString RadioButton(string Name, object Value, object HtmlAttributes)
    {
      return InputExtensions.RadioButton(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RadioButton(string Name, object Value, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.RadioButton(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RadioButton(string Name, object Value, bool IsChecked)
    {
      return InputExtensions.RadioButton(this, Name, Value, IsChecked);
    }
    public System.Web.Mvc.MvcHtmlString RadioButton(string Name, object Value, bool IsChecked, object HtmlAttributes)
    {
      return InputExtensions.RadioButton(this, Name, Value, IsChecked, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RadioButton(string Name, object Value, bool IsChecked, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.RadioButton(this, Name, Value, IsChecked, HtmlAttributes);
    }
    /// <summary>
    /// The button is checked when the expression's value equals Value, and the name and id come
    /// from the expression.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString RadioButtonFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression, object Value)
    {
      return InputExtensions.RadioButtonFor(this, Expression, Value);
    }
    public System.Web.Mvc.MvcHtmlString RadioButtonFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression, object Value, object HtmlAttributes)
    {
      return InputExtensions.RadioButtonFor(this, Expression, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RadioButtonFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression, object Value, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.RadioButtonFor(this, Expression, Value, HtmlAttributes);
    }
    /// <summary>
    /// Like the other input helpers, a posted value held in ModelState takes precedence over the
    /// given value or model value. After a failed post, the user's input is therefore shown again.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString TextBox(string Name)
    {
      return InputExtensions.TextBox(this, Name);
    }
    public System.Web.Mvc.MvcHtmlString TextBox(string Name, object Value)
    {
      return InputExtensions.TextBox(this, Name, Value);
    }
    /// <summary>
    /// Format is a composite format string applied to the value, for example "{0:d}" for a short
    /// date.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString TextBox(string Name, object Value, string Format)
    {
      return InputExtensions.TextBox(this, Name, Value, Format);
    }
    public System.Web.Mvc.MvcHtmlString TextBox(string Name, object Value, object HtmlAttributes)
    {
      return InputExtensions.TextBox(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextBox(string Name, object Value, string Format, object HtmlAttributes)
    {
      return InputExtensions.TextBox(this, Name, Value, Format, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextBox(string Name, object Value, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.TextBox(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextBox(string Name, object Value, string Format, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.TextBox(this, Name, Value, Format, HtmlAttributes);
    }
    /// <summary>
    /// The name and id come from the expression, so m =&gt; m.Address.City yields the name
    /// Address.City and the id Address_City.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString TextBoxFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression)
    {
      return InputExtensions.TextBoxFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString TextBoxFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression, string Format)
    {
      return InputExtensions.TextBoxFor(this, Expression, Format);
    }
    public System.Web.Mvc.MvcHtmlString TextBoxFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression, object HtmlAttributes)
    {
      return InputExtensions.TextBoxFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextBoxFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression, string Format, object HtmlAttributes)
    {
      return InputExtensions.TextBoxFor(this, Expression, Format, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RadioButton(string Name, object Value)
    {
      return InputExtensions.RadioButton(this, Name, Value);
    }
    public System.Web.Mvc.MvcHtmlString TextBoxFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.TextBoxFor(this, Expression, HtmlAttributes);
    }
    /// <summary>
    /// PasswordFor does not fill in the model's current value, so the field renders empty.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString PasswordFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.PasswordFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString PasswordFor<TProperty>(Expression<Func<TModel, TProperty>> Expression)
    {
      return InputExtensions.PasswordFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString CheckBox(string Name, bool IsChecked)
    {
      return InputExtensions.CheckBox(this, Name, IsChecked);
    }
    public System.Web.Mvc.MvcHtmlString CheckBox(string Name, bool IsChecked, object HtmlAttributes)
    {
      return InputExtensions.CheckBox(this, Name, IsChecked, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString CheckBox(string Name, object HtmlAttributes)
    {
      return InputExtensions.CheckBox(this, Name, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString CheckBox(string Name, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.CheckBox(this, Name, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString CheckBox(string Name, bool IsChecked, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.CheckBox(this, Name, IsChecked, HtmlAttributes);
    }
    /// <summary>
    /// CheckBoxFor accepts only bool expressions, so nullable or non-bool properties do not compile
    /// against these overloads.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString CheckBoxFor(Expression<Func<TModel, bool>> Expression)
    {
      return InputExtensions.CheckBoxFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString CheckBoxFor(Expression<Func<TModel, bool>> Expression, object HtmlAttributes)
    {
      return InputExtensions.CheckBoxFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString CheckBoxFor(Expression<Func<TModel, bool>> Expression, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.CheckBoxFor(this, Expression, HtmlAttributes);
    }
    /// <summary>
    /// Hidden fields carry values back on post, and a ModelState entry for the same name takes
    /// precedence over the value passed here.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Hidden(string Name)
    {
      return InputExtensions.Hidden(this, Name);
    }
    public System.Web.Mvc.MvcHtmlString Hidden(string Name, object Value)
    {
      return InputExtensions.Hidden(this, Name, Value);
    }
    public System.Web.Mvc.MvcHtmlString Hidden(string Name, object Value, object HtmlAttributes)
    {
      return InputExtensions.Hidden(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString Hidden(string Name, object Value, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.Hidden(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString HiddenFor<TProperty>(Expression<Func<TModel, TProperty>> Expression)
    {
      return InputExtensions.HiddenFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString HiddenFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, object HtmlAttributes)
    {
      return InputExtensions.HiddenFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString HiddenFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.HiddenFor(this, Expression, HtmlAttributes);
    }
    /// <summary>
    /// Password overloads emit the value only when one is passed explicitly.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Password(string Name)
    {
      return InputExtensions.Password(this, Name);
    }
    public System.Web.Mvc.MvcHtmlString Password(string Name, object Value)
    {
      return InputExtensions.Password(this, Name, Value);
    }
    public System.Web.Mvc.MvcHtmlString Password(string Name, object Value, object HtmlAttributes)
    {
      return InputExtensions.Password(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString Password(string Name, object Value, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.Password(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString PasswordFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, object HtmlAttributes)
    {
      return InputExtensions.PasswordFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextBoxFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string Format, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return InputExtensions.TextBoxFor(this, Expression, Format, HtmlAttributes);
    }
    /// <summary>
    /// Label text defaults to the display name from metadata, else the last segment of the
    /// expression; a LabelText argument overrides it. The for attribute points at the matching
    /// input's id.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Label(string Expression)
    {
      return LabelExtensions.Label(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString LabelForModel(System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LabelExtensions.LabelForModel(this, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString LabelForModel(object HtmlAttributes)
    {
      return LabelExtensions.LabelForModel(this, HtmlAttributes);
    }
    /// <summary>
    /// A string argument binds to LabelText here, while other objects bind to the HtmlAttributes
    /// overload.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString LabelForModel(string LabelText)
    {
      return LabelExtensions.LabelForModel(this, LabelText);
    }
    public System.Web.Mvc.MvcHtmlString LabelForModel()
    {
      return LabelExtensions.LabelForModel(this);
    }
    public System.Web.Mvc.MvcHtmlString LabelFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string LabelText, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LabelExtensions.LabelFor(this, Expression, LabelText, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString LabelFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string LabelText, object HtmlAttributes)
    {
      return LabelExtensions.LabelFor(this, Expression, LabelText, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString LabelFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LabelExtensions.LabelFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString LabelFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, object HtmlAttributes)
    {
      return LabelExtensions.LabelFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString LabelFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string LabelText)
    {
      return LabelExtensions.LabelFor(this, Expression, LabelText);
    }
    public System.Web.Mvc.MvcHtmlString LabelFor<TProperty>(Expression<Func<TModel, TProperty>> Expression)
    {
      return LabelExtensions.LabelFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString Label(string Expression, string LabelText, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LabelExtensions.Label(this, Expression, LabelText, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString Label(string Expression, string LabelText, object HtmlAttributes)
    {
      return LabelExtensions.Label(this, Expression, LabelText, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString Label(string Expression, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LabelExtensions.Label(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString Label(string Expression, object HtmlAttributes)
    {
      return LabelExtensions.Label(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString Label(string Expression, string LabelText)
    {
      return LabelExtensions.Label(this, Expression, LabelText);
    }
    public System.Web.Mvc.MvcHtmlString LabelForModel(string LabelText, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LabelExtensions.LabelForModel(this, LabelText, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString LabelForModel(string LabelText, object HtmlAttributes)
    {
      return LabelExtensions.LabelForModel(this, LabelText, HtmlAttributes);
    }
    /// <summary>
    /// ActionLink overloads generate anchors to an action. Without a controller name, the link
    /// stays within the current controller; with Protocol and HostName, it becomes an absolute URL.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName);
    }
    /// <summary>
    /// RouteLink builds the URL from a named route or from route values alone, without taking
    /// action and controller names directly.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, string RouteName, System.Web.Routing.RouteValueDictionary RouteValues, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteName, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, string RouteName, object RouteValues, object HtmlAttributes)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteName, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, System.Web.Routing.RouteValueDictionary RouteValues, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, object RouteValues, object HtmlAttributes)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, string RouteName, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteName, RouteValues);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, string RouteName, object RouteValues)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteName, RouteValues);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, string RouteName)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteName);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteValues);
    }
    /// <summary>
    /// Fragment is appended after a # in the generated URL, and Protocol and HostName make the URL
    /// absolute.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, string RouteName, string Protocol, string HostName, string Fragment, object RouteValues, object HtmlAttributes)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteName, Protocol, HostName, Fragment, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, object RouteValues)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteValues);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, string ControllerName, string Protocol, string HostName, string Fragment, object RouteValues, object HtmlAttributes)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, ControllerName, Protocol, HostName, Fragment, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, string ControllerName, System.Web.Routing.RouteValueDictionary RouteValues, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, ControllerName, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, string ControllerName, object RouteValues, object HtmlAttributes)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, ControllerName, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, string ControllerName)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, ControllerName);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, System.Web.Routing.RouteValueDictionary RouteValues, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, System.Web.Routing.RouteValueDictionary RouteValues)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, RouteValues);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, object RouteValues, object HtmlAttributes)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, object RouteValues)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, RouteValues);
    }
    public System.Web.Mvc.MvcHtmlString ActionLink(string LinkText, string ActionName, string ControllerName, string Protocol, string HostName, string Fragment, System.Web.Routing.RouteValueDictionary RouteValues, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LinkExtensions.ActionLink(this, LinkText, ActionName, ControllerName, Protocol, HostName, Fragment, RouteValues, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString RouteLink(string LinkText, string RouteName, string Protocol, string HostName, string Fragment, System.Web.Routing.RouteValueDictionary RouteValues, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return LinkExtensions.RouteLink(this, LinkText, RouteName, Protocol, HostName, Fragment, RouteValues, HtmlAttributes);
    }
    /// <summary>
    /// The Id helpers return the value MVC uses for an input's id attribute, in which characters
    /// invalid for ids, such as dots, become underscores.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Id(string Name)
    {
      return NameExtensions.Id(this, Name);
    }
    public System.Web.Mvc.MvcHtmlString IdFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression)
    {
      return NameExtensions.IdFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString IdForModel()
    {
      return NameExtensions.IdForModel(this);
    }
    /// <summary>
    /// The Name helpers return the full HTML field name, including any template prefix, as used by
    /// model binding.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Name(string Name)
    {
      return NameExtensions.Name(this, Name);
    }
    public System.Web.Mvc.MvcHtmlString NameFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression)
    {
      return NameExtensions.NameFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString NameForModel()
    {
      return NameExtensions.NameForModel(this);
    }
    /// <summary>
    /// Partial returns the rendered view as a string, while RenderPartial writes to the output
    /// directly. Both locate the view through MVC's view engines, not through
    /// MvcHandler.DisplayTemplates.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Partial(string PartialViewName)
    {
      return PartialExtensions.Partial(this, PartialViewName);
    }
    public System.Web.Mvc.MvcHtmlString Partial(string PartialViewName, System.Web.Mvc.ViewDataDictionary ViewDataParameter)
    {
      return PartialExtensions.Partial(this, PartialViewName, ViewDataParameter);
    }
    /// <summary>
    /// The given Model replaces the current model for the partial, while the current view data is
    /// passed along.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Partial(string PartialViewName, object Model)
    {
      return PartialExtensions.Partial(this, PartialViewName, Model);
    }
    public System.Web.Mvc.MvcHtmlString Partial(string PartialViewName, object Model, System.Web.Mvc.ViewDataDictionary ViewDataParameter)
    {
      return PartialExtensions.Partial(this, PartialViewName, Model, ViewDataParameter);
    }
    public void RenderPartial(string PartialViewName)
    {
      RenderPartialExtensions.RenderPartial(this, PartialViewName);
    }
    public void RenderPartial(string PartialViewName, System.Web.Mvc.ViewDataDictionary ViewDataParameter)
    {
      RenderPartialExtensions.RenderPartial(this, PartialViewName, ViewDataParameter);
    }
    public void RenderPartial(string PartialViewName, object Model)
    {
      RenderPartialExtensions.RenderPartial(this, PartialViewName, Model);
    }
    public void RenderPartial(string PartialViewName, object Model, System.Web.Mvc.ViewDataDictionary ViewDataParameter)
    {
      RenderPartialExtensions.RenderPartial(this, PartialViewName, Model, ViewDataParameter);
    }
    /// <summary>
    /// With no list given, the options are read from ViewData under the same name. ViewData must
    /// therefore hold an IEnumerable&lt;SelectListItem&gt; at that key.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DropDownList(string Name)
    {
      return SelectExtensions.DropDownList(this, Name);
    }
    /// <summary>
    /// ListBox helpers render a multi-select list, and the expression's value selects the matching
    /// items.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString ListBoxFor<TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList)
    {
      return SelectExtensions.ListBoxFor(this, Expression, SelectList);
    }
    public System.Web.Mvc.MvcHtmlString ListBox(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return SelectExtensions.ListBox(this, Name, SelectList, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ListBox(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, object HtmlAttributes)
    {
      return SelectExtensions.ListBox(this, Name, SelectList, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ListBox(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList)
    {
      return SelectExtensions.ListBox(this, Name, SelectList);
    }
    public System.Web.Mvc.MvcHtmlString ListBox(string Name)
    {
      return SelectExtensions.ListBox(this, Name);
    }
    /// <summary>
    /// The options come from the enum's values, and OptionLabel adds an empty-valued first entry
    /// showing that text.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString EnumDropDownListFor<TEnum>(Expression<Func<TModel, TEnum>> Expression, string OptionLabel, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return SelectExtensions.EnumDropDownListFor(this, Expression, OptionLabel, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString EnumDropDownListFor<TEnum>(Expression<Func<TModel, TEnum>> Expression, string OptionLabel, object HtmlAttributes)
    {
      return SelectExtensions.EnumDropDownListFor(this, Expression, OptionLabel, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString EnumDropDownListFor<TEnum>(Expression<Func<TModel, TEnum>> Expression, string OptionLabel)
    {
      return SelectExtensions.EnumDropDownListFor(this, Expression, OptionLabel);
    }
    public System.Web.Mvc.MvcHtmlString EnumDropDownListFor<TEnum>(Expression<Func<TModel, TEnum>> Expression, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return SelectExtensions.EnumDropDownListFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString EnumDropDownListFor<TEnum>(Expression<Func<TModel, TEnum>> Expression, object HtmlAttributes)
    {
      return SelectExtensions.EnumDropDownListFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString EnumDropDownListFor<TEnum>(Expression<Func<TModel, TEnum>> Expression)
    {
      return SelectExtensions.EnumDropDownListFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString ListBoxFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, object HtmlAttributes)
    {
      return SelectExtensions.ListBoxFor(this, Expression, SelectList, HtmlAttributes);
    }
    /// <summary>
    /// OptionLabel adds a leading option with an empty value, so a required rule can reject the
    /// unselected state.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DropDownListFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, string OptionLabel, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return SelectExtensions.DropDownListFor(this, Expression, SelectList, OptionLabel, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString DropDownListFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, string OptionLabel)
    {
      return SelectExtensions.DropDownListFor(this, Expression, SelectList, OptionLabel);
    }
    public System.Web.Mvc.MvcHtmlString DropDownListFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return SelectExtensions.DropDownListFor(this, Expression, SelectList, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString DropDownListFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, object HtmlAttributes)
    {
      return SelectExtensions.DropDownListFor(this, Expression, SelectList, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString DropDownListFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList)
    {
      return SelectExtensions.DropDownListFor(this, Expression, SelectList);
    }
    public System.Web.Mvc.MvcHtmlString DropDownList(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, string OptionLabel, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return SelectExtensions.DropDownList(this, Name, SelectList, OptionLabel, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString DropDownList(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, string OptionLabel, object HtmlAttributes)
    {
      return SelectExtensions.DropDownList(this, Name, SelectList, OptionLabel, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString DropDownList(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, string OptionLabel)
    {
      return SelectExtensions.DropDownList(this, Name, SelectList, OptionLabel);
    }
    public System.Web.Mvc.MvcHtmlString DropDownList(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return SelectExtensions.DropDownList(this, Name, SelectList, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString DropDownList(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, object HtmlAttributes)
    {
      return SelectExtensions.DropDownList(this, Name, SelectList, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString DropDownList(string Name, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList)
    {
      return SelectExtensions.DropDownList(this, Name, SelectList);
    }
    /// <summary>
    /// The options come from ViewData under Name. A string second argument binds to OptionLabel,
    /// not to a select list.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString DropDownList(string Name, string OptionLabel)
    {
      return SelectExtensions.DropDownList(this, Name, OptionLabel);
    }
    public System.Web.Mvc.MvcHtmlString DropDownListFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, string OptionLabel, object HtmlAttributes)
    {
      return SelectExtensions.DropDownListFor(this, Expression, SelectList, OptionLabel, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ListBoxFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IEnumerable<System.Web.Mvc.SelectListItem> SelectList, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return SelectExtensions.ListBoxFor(this, Expression, SelectList, HtmlAttributes);
    }
    /// <summary>
    /// TextArea writes the value between the element's tags rather than into an attribute.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString TextArea(string Name)
    {
      return TextAreaExtensions.TextArea(this, Name);
    }
    public System.Web.Mvc.MvcHtmlString TextArea(string Name, object HtmlAttributes)
    {
      return TextAreaExtensions.TextArea(this, Name, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextArea(string Name, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return TextAreaExtensions.TextArea(this, Name, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextArea(string Name, string Value)
    {
      return TextAreaExtensions.TextArea(this, Name, Value);
    }
    public System.Web.Mvc.MvcHtmlString TextArea(string Name, string Value, object HtmlAttributes)
    {
      return TextAreaExtensions.TextArea(this, Name, Value, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextArea(string Name, string Value, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return TextAreaExtensions.TextArea(this, Name, Value, HtmlAttributes);
    }
    /// <summary>
    /// Row and Columns become the rows and cols attributes of the textarea.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString TextArea(string Name, string Value, int Row, int Columns, object HtmlAttributes)
    {
      return TextAreaExtensions.TextArea(this, Name, Value, Row, Columns, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextArea(string Name, string Value, int Row, int Columns, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return TextAreaExtensions.TextArea(this, Name, Value, Row, Columns, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextAreaFor<TProperty>(Expression<Func<TModel, TProperty>> Expression)
    {
      return TextAreaExtensions.TextAreaFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString TextAreaFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, object HtmlAttributes)
    {
      return TextAreaExtensions.TextAreaFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextAreaFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return TextAreaExtensions.TextAreaFor(this, Expression, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextAreaFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, int Row, int Columns, object HtmlAttributes)
    {
      return TextAreaExtensions.TextAreaFor(this, Expression, Row, Columns, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString TextAreaFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, int Row, int Columns, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return TextAreaExtensions.TextAreaFor(this, Expression, Row, Columns, HtmlAttributes);
    }
    /// <summary>
    /// Validate and ValidateFor render nothing; they record the field's client validation rules for
    /// the current form context.
    /// </summary>
    public void Validate(string ModelName)
    {
      ValidationExtensions.Validate(this, ModelName);
    }
    public void ValidateFor<TProperty>(Expression<Func<TModel, TProperty>> Expression)
    {
      ValidationExtensions.ValidateFor(this, Expression);
    }
    /// <summary>
    /// ValidationMessage shows the ModelState error for the given key, and a ValidationMessage
    /// argument replaces the stored error text.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName);
    }
    /// <summary>
    /// ExcludePropertyErrors limits the summary to model-level errors, which are stored under an
    /// empty key. HeadingTag sets the element that wraps Message.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString ValidationSummary(bool ExcludePropertyErrors, string Message, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return ValidationExtensions.ValidationSummary(this, ExcludePropertyErrors, Message, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(string Message, System.Collections.Generic.IDictionary<string, object> HtmlAttributes, string HeadingTag)
    {
      return ValidationExtensions.ValidationSummary(this, Message, HtmlAttributes, HeadingTag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(string Message, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return ValidationExtensions.ValidationSummary(this, Message, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(bool ExcludePropertyErrors, string Message, object HtmlAttributes, string HeadingTag)
    {
      return ValidationExtensions.ValidationSummary(this, ExcludePropertyErrors, Message, HtmlAttributes, HeadingTag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(bool ExcludePropertyErrors, string Message, object HtmlAttributes)
    {
      return ValidationExtensions.ValidationSummary(this, ExcludePropertyErrors, Message, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(string Message, object HtmlAttributes, string HeadingTag)
    {
      return ValidationExtensions.ValidationSummary(this, Message, HtmlAttributes, HeadingTag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(string Message, object HtmlAttributes)
    {
      return ValidationExtensions.ValidationSummary(this, Message, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(bool ExcludePropertyErrors, string Message, string HeadingTag)
    {
      return ValidationExtensions.ValidationSummary(this, ExcludePropertyErrors, Message, HeadingTag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(bool ExcludePropertyErrors, string Message)
    {
      return ValidationExtensions.ValidationSummary(this, ExcludePropertyErrors, Message);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(string Message, string HeadingTag)
    {
      return ValidationExtensions.ValidationSummary(this, Message, HeadingTag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(string Message)
    {
      return ValidationExtensions.ValidationSummary(this, Message);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(bool ExcludePropertyErrors)
    {
      return ValidationExtensions.ValidationSummary(this, ExcludePropertyErrors);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary()
    {
      return ValidationExtensions.ValidationSummary(this);
    }
    /// <summary>
    /// Tag sets the element that wraps the message instead of the default span. The ModelState key
    /// comes from the expression.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString ValidationMessageFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string ValidationMessage, System.Collections.Generic.IDictionary<string, object> HtmlAttributes, string Tag)
    {
      return ValidationExtensions.ValidationMessageFor(this, Expression, ValidationMessage, HtmlAttributes, Tag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessageFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string ValidationMessage, object HtmlAttributes, string Tag)
    {
      return ValidationExtensions.ValidationMessageFor(this, Expression, ValidationMessage, HtmlAttributes, Tag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessageFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string ValidationMessage, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return ValidationExtensions.ValidationMessageFor(this, Expression, ValidationMessage, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessageFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string ValidationMessage, object HtmlAttributes)
    {
      return ValidationExtensions.ValidationMessageFor(this, Expression, ValidationMessage, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessageFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string ValidationMessage)
    {
      return ValidationExtensions.ValidationMessageFor(this, Expression, ValidationMessage);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessageFor<TProperty>(Expression<Func<TModel, TProperty>> Expression)
    {
      return ValidationExtensions.ValidationMessageFor(this, Expression);
    }
    /// <summary>
    /// The string overloads take the ModelState key directly, so it must match the posted field
    /// name, such as Address.City.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, string ValidationMessage, System.Collections.Generic.IDictionary<string, object> HtmlAttributes, string Tag)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, ValidationMessage, HtmlAttributes, Tag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, string ValidationMessage, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, ValidationMessage, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, System.Collections.Generic.IDictionary<string, object> HtmlAttributes, string Tag)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, HtmlAttributes, Tag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, System.Collections.Generic.IDictionary<string, object> HtmlAttributes)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, string ValidationMessage, string Tag)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, ValidationMessage, Tag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, string ValidationMessage, object HtmlAttributes, string Tag)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, ValidationMessage, HtmlAttributes, Tag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, string ValidationMessage, object HtmlAttributes)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, ValidationMessage, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, string ValidationMessage)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, ValidationMessage);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, object HtmlAttributes, string Tag)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, HtmlAttributes, Tag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessage(string ModelName, object HtmlAttributes)
    {
      return ValidationExtensions.ValidationMessage(this, ModelName, HtmlAttributes);
    }
    public System.Web.Mvc.MvcHtmlString ValidationSummary(bool ExcludePropertyErrors, string Message, System.Collections.Generic.IDictionary<string, object> HtmlAttributes, string HeadingTag)
    {
      return ValidationExtensions.ValidationSummary(this, ExcludePropertyErrors, Message, HtmlAttributes, HeadingTag);
    }
    public System.Web.Mvc.MvcHtmlString ValidationMessageFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string ValidationMessage, string Tag)
    {
      return ValidationExtensions.ValidationMessageFor(this, Expression, ValidationMessage, Tag);
    }
    /// <summary>
    /// Value helpers return the HTML-encoded value for a name from ModelState or ViewData, for use
    /// inside attributes; Format is applied when given.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString Value(string Name)
    {
      return ValueExtensions.Value(this, Name);
    }
    public System.Web.Mvc.MvcHtmlString Value(string Name, string Format)
    {
      return ValueExtensions.Value(this, Name, Format);
    }
    public System.Web.Mvc.MvcHtmlString ValueFor<TProperty>(Expression<Func<TModel, TProperty>> Expression)
    {
      return ValueExtensions.ValueFor(this, Expression);
    }
    public System.Web.Mvc.MvcHtmlString ValueFor<TProperty>(Expression<Func<TModel, TProperty>> Expression, string Format)
    {
      return ValueExtensions.ValueFor(this, Expression, Format);
    }
    /// <summary>
    /// ValueForModel returns the model's own value, with the optional Format applied in the
    /// overload below.
    /// </summary>
    public System.Web.Mvc.MvcHtmlString ValueForModel()
    {
      return ValueExtensions.ValueForModel(this);
    }
    public System.Web.Mvc.MvcHtmlString ValueForModel(string Format)
    {
      return ValueExtensions.ValueForModel(this, Format);
    }
  }
}
