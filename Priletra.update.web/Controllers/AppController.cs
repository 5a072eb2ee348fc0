/*
 * Serves the start page. App/Index, which the default route also reaches for an empty path, sets
 * the page title and renders its default view.
 */
using System;
using System.Data.Entity;

using System.Web;
using System.Web.Mvc;
using Priletra.update.data;
using Priletra.update.data.Models;
using Priletra.update.web.Models;
using static Priletra.update.data.Models.UpdateQuery;

namespace Priletra.update.web.Controllers
{
    public class AppController : Controller
    {        
        public ActionResult Index() 
        {
            ViewData["Title"] = "Priletra.Update - Start";
            
            return View();
        }   
    }
}
