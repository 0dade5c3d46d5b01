<%@ WebHandler Language="C#" Class="staffphoto" %>
using System;
using System.Collections;
using System.Data;
using System.Web;

/// <summary>
/// Writes the photo of the staff member named by staff_code; empty when there is none.
/// </summary>
public class staffphoto : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        Hashtable p = new Hashtable();
        p.Add("@staff", Convert.ToString(context.Request.QueryString["staff_code"]));
        DataSet ds = new DAccess2().select_method("select photo from staff_photo where staff_code=@staff", p, "Text");
        if (ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0][0] is byte[])
        {
            context.Response.ContentType = "image/jpeg";
            context.Response.BinaryWrite((byte[])ds.Tables[0].Rows[0][0]);
        }
    }

    public bool IsReusable
    {
        get { return true; }
    }
}
