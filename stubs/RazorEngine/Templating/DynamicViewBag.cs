// Stands in for RazorEngine.Templating.DynamicViewBag: a dynamic bag of named values.
using System.Collections.Generic;
using System.Dynamic;

namespace RazorEngine.Templating
{
    public class DynamicViewBag : DynamicObject
    {
        private readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void AddValue(string Name, object Value)
        {
            Values[Name] = Value;
        }

        public void AddDictionary(IDictionary<string, object> Values)
        {
            foreach (var Item in Values)
            {
                this.Values[Item.Key] = Item.Value;
            }
        }

        public override bool TryGetMember(GetMemberBinder Binder, out object Result)
        {
            Values.TryGetValue(Binder.Name, out Result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder Binder, object Value)
        {
            Values[Binder.Name] = Value;
            return true;
        }
    }
}
