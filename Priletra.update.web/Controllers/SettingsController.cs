/*
 * Exposes the Configs table, keyed by the Configurations enum, as endpoints. They can list every
 * enum member with its label and stored value, read one value by numeric id, or create or
 * overwrite one value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Management;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.web.Models;

namespace Priletra.update.web.Controllers
{
    public class SettingsController : Controller
    {
        [HttpGet]
        public Setting[] GetSettings()
        {
            using (var Ctx = data.Context.NewContext())
            {
                // All rows are loaded once, so each member's lookup runs in memory rather than as
                // a separate query.
                var Configs = Ctx.Configs.ToArray();
                var Settings = new List<Setting>();
                foreach (data.Models.Config.Configurations enumValue in typeof(data.Models.Config.Configurations).GetEnumValues())
                {
                    Settings.Add(new Setting()
                    {
                        Id = (int)enumValue,
                        Bezeichnung = typeof(data.Models.Config.Configurations).GetField(enumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().Select(X => X.Description).DefaultIfEmpty(enumValue.ToString()).FirstOrDefault(),
                        Wert = Configs.Where(X => X.ConfigKey == enumValue).Select(X => X.ConfigValue).FirstOrDefault(),
                    });
                }
                return Settings.ToArray();
            }
        }

        [HttpGet]
        public string GetSetting(int Id)
        {
            using (var Ctx = data.Context.NewContext())
            {
                // The int is cast to the enum as is, so an id with no stored row returns null.
                var result = Ctx.Configs.FirstOrDefault(X => X.ConfigKey == (data.Models.Config.Configurations)Id);
                return result?.ConfigValue;
            }
        }

        [HttpPut]
        public void SetSetting(int Id, string Value)
        {
            using (var Ctx = data.Context.NewContext())
            {
                var result = Ctx.Configs.FirstOrDefault(X => X.ConfigKey == (data.Models.Config.Configurations)Id);
                if (result == null)
                {
                    result = new data.Models.Config()
                    {
                        ConfigKey = (data.Models.Config.Configurations)Id,
                    };
                    Ctx.Configs.Add(result);
                }
                result.ConfigValue = Value;
                Ctx.SaveChanges();
            }
        }
    }
}
