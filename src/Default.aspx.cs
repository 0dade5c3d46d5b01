using System;
using System.Collections;
using System.Data;
using System.Web.Security;

/// <summary>
/// Sign-in: checks the user name and password against usermaster, records an entry and sets the
/// session keys that the master page reads.
/// </summary>
public partial class _Default : System.Web.UI.Page
{
    DAccess2 da = new DAccess2();

    protected void btnlogin_Click(object sender, EventArgs e)
    {
        Hashtable p = new Hashtable();
        p.Add("@user", txtuser.Text.Trim());
        p.Add("@pass", txtpass.Text);
        DataSet ds = da.select_method("select user_code, college_code, group_code, staff_code from usermaster where user_id=@user and password=@pass", p, "Text");
        if (ds.Tables[0].Rows.Count == 0)
        {
            lblmsg.Text = "Wrong user name or password";
            return;
        }
        DataRow user = ds.Tables[0].Rows[0];
        string entryCode = Guid.NewGuid().ToString("N");
        p.Clear();
        p.Add("@entry", entryCode);
        p.Add("@user", Convert.ToString(user["user_code"]));
        da.select_method("insert into UserEntry (Entry_Code, user_code, Login_Time) values (@entry, @user, CURRENT_TIMESTAMP)", p, "Text");

        Session["collegecode"] = Convert.ToString(user["college_code"]);
        Session["usercode"] = Convert.ToString(user["user_code"]);
        Session["group_code"] = Convert.ToString(user["group_code"]);
        Session["Staff_Code"] = Convert.ToString(user["staff_code"]);
        Session["Entry_Code"] = entryCode;
        FormsAuthentication.SetAuthCookie(txtuser.Text.Trim(), false);
        Response.Redirect("~/Home.aspx");
    }
}
