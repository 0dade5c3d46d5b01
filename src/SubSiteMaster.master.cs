/*
 * Builds the shared header and menu shell for the pages under this master. Each load checks for a
 * college session, picks the group or user code that rights are checked against, shows the college
 * name and the signed-in person, and applies the user's theme color. It then makes sure the six
 * chart rows from BuildTable exist in Security_Rights_Details, reads back the rows that code may
 * open, and builds up to four link lists from them. A logout handler ends the session and the
 * forms sign-in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


public partial class SubSiteMaster : System.Web.UI.MasterPage
{
    /// <summary>
    /// Shared data helper; every query in this master goes through it.
    /// </summary>
    DAccess2 da = new DAccess2();
    /// <summary>
    /// Scratch buffer for the staff lookup queries in Page_Load, overwritten before each use.
    /// </summary>
    string sql = string.Empty;
    /// <summary>
    /// WHERE-clause fragment set on every load and spliced into both rights subqueries, e.g. "
    /// group_code=12" or " user_code=5".
    /// </summary>
    string grouporusercode = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Redirect with its default end-response behaviour stops this request, so nothing below
        // runs without a college session.
        if (Session["collegecode"] == null)
        {
            Response.Redirect("~/Default.aspx");
        }

        string Group_Code = Convert.ToString(Session["group_code"]);
        // A group code may hold several codes separated by semicolons; only the first is used, so
        // "12;15" gives "12".
        if (Group_Code.Contains(";"))
        {
            string[] group_semi = Group_Code.Split(';');
            Group_Code = group_semi[0];
        }

        // The test reads the whole session value, not the split one, and sends empty, "0" and "-1"
        // to the per-user rights lookup instead of the group one.
        if (Session["group_code"].ToString().Trim() != "" && Session["group_code"].ToString().Trim() != "0" && Session["group_code"].ToString().Trim() != "-1")
        { 
          grouporusercode = " group_code=" + Group_Code;
        }
        else
        {
            grouporusercode = " user_code=" + Session["usercode"].ToString().Trim();
        }

        string collegecode = Session["Collegecode"].ToString();
        string collegename = da.GetFunction("select collname from collinfo where  college_code='" + collegecode + "'");
        string check_value = da.GetFunction("select LinkValue from New_InsSettings where LinkName='UseCommonCollegeCode' and user_code ='" + this.Session["UserCode"].ToString() + "'");
        // When this user's UseCommonCollegeCode setting is "1", the common name replaces the
        // college name. It only does so if it has more than one character after trimming, so an
        // empty or one-letter com_name keeps collname.
        if (check_value == "1")
        {
            string scollname = da.GetFunction("select com_name from collinfo where  college_code='" + collegecode + "'").Trim();
            collegename = scollname.Length > 1? scollname: collegename;
        }
        lblcolname.Text = collegename;
       
        //--- get favourite theme color
        string farcolor = da.GetFunction("select Farvour_color from user_color where user_code='" + this.Session["UserCode"].ToString() + "' and college_code='" + collegecode + "'");

        //---set defult color theme
        string mastmenupagecolor = "";
        // A stored value of "0" selects the built-in default color. Any other value, including an
        // empty result, is used as the CSS color as it stands.
        if (farcolor.Trim() == "0")
        {
            mastmenupagecolor = "#06d995";
        }
        else
        {
            mastmenupagecolor = farcolor;
        }

        // The header bar style and the name, designation and department labels are set only on the
        // first request. Postbacks do not refresh them here.
        if (!IsPostBack)
        {
            //---add to div
            MainDivIdValue.Attributes.Add("style", "background-color:" + mastmenupagecolor + ";border-bottom: 6px solid lightyellow; box-shadow: 0 0 11px -4px; height: 58px; left: 0; position: fixed; z-index: 2; top: 0; width: 100%;");

            // A staff code in session shows the staff photo and job details. Otherwise only the
            // full name from usermaster is shown.
            if (Convert.ToString(Session["Staff_Code"]) != "")
            {
                // Both image controls point at the same photo handler for this staff code.
                img_stfphoto.ImageUrl = "~/Handler/staffphoto.ashx?staff_code=" + Session["Staff_Code"];
                imgstdphoto.ImageUrl = "~/Handler/staffphoto.ashx?staff_code=" + Session["Staff_Code"];

                // Only the latest stafftrans record (latestrec=1) gives the designation. The
                // department lookup below uses the same filter.
                sql = "select desig_code from stafftrans where staff_code='" + Convert.ToString(Session["Staff_Code"]) + "' and latestrec=1";
                string designationCode = da.GetFunction(sql);
                // With no current designation, the name, designation and department labels are all
                // left unset for staff users.
                if (designationCode != "" && designationCode != null)
                {
                    sql = "select dm.desig_name from desig_master dm where dm.desig_code='" + designationCode + "' and collegecode=" + Session["collegecode"].ToString();
                    string designation = da.GetFunction(sql);

                    sql = "select staff_name from staffmaster where staff_code='" + Session["staff_code"] + "'";
                    string staffname = da.GetFunction(sql);

                    sql = "select dt.dept_acronym from Department dt,stafftrans st where dt.Dept_code=st.dept_code and staff_code='" + Session["staff_code"] + "' and latestrec=1";

                    string dept_name = da.GetFunction(sql);
                    lbslstaffname.Text = staffname;
                    lbldesignation.Text = designation;
                    lbldept.Text = dept_name;
                }
            }
            else
            {
                sql = "select full_name from usermaster where user_code='" + Session["UserCode"] + "'";
                string FullName = da.GetFunction(sql);
                lbslstaffname.Text = FullName;
            }
        }
        try
        {

            // The seeding must run before the rights query below, so the chart rows exist when the
            // menu is read. It runs on every request, postbacks included.
            EntryCheck();
            DataView dvprg;

            // One batch returns two result sets. Table 0 has the distinct header names and table 1
            // has the full link rows, in header order and then page order. Both are limited to
            // rights granted to grouporusercode and to ModuleName 'Charts'.
            string sqlquery = "  select distinct HeaderName from Security_Rights_Details where Rights_Code in(select rights_code from security_user_right where " + grouporusercode + " ) and ModuleName='Charts'";
            sqlquery = sqlquery + " select ModuleName ,HeaderName ,Rights_Code ,ReportId ,ReportName ,PageName ,HelpURL  from Security_Rights_Details where Rights_Code in (select rights_code from security_user_right where " + grouporusercode + " ) and ModuleName='Charts'  order by HeaderPriority, PagePriority asc";
            
            DataSet ds = da.select_method_wo_parameter(sqlquery, "Text");
            // The menus are built only when both result sets have rows. Otherwise the four list
            // controls keep whatever visibility the markup gives them.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[1].Rows.Count > 0)
            {
                // Each RowFilter replaces the one before, so the one DefaultView is reused in turn
                // for Master, Operation, Report and Charts. BuildTable only seeds rows whose
                // header is 'Charts'. The other three lists fill only from rows with ModuleName
                // 'Charts' that are already in the table.
                ds.Tables[1].DefaultView.RowFilter = " HeaderName='Master'";
                dvprg = ds.Tables[1].DefaultView;
                if (dvprg.Count > 0)
                {
                    MasterList.Visible = true;
                    // Each matching row becomes one li holding one anchor. The rows come in the
                    // sort order from the query, so PagePriority decides their order within a
                    // list.
                    for (int h = 0; h < dvprg.Count; h++)
                    {
                        HtmlGenericControl li = new HtmlGenericControl("li");
                        // Add menu items
                        tabs1.Controls.Add(li);
                        tabs1.Attributes.Add("style", "background-color: #F0F0F0;box-shadow: 0px 0px 8px #999999; -moz-box-shadow: 0px 0px 10px #999999;-webkit-box-shadow: 0px 0px 10px #999999;border: 1px solid #D9D9D9;border-radius: 0px 15px 0px 15px;");
                        HtmlGenericControl ahref = new HtmlGenericControl("a");
                        // Add link to menu items
                        ahref.Attributes.Add("target", "_blank");
                        // PageName is used as a relative href and ReportName as the link text.
                        // Links open in a new browsing context because of target _blank.
                        ahref.Attributes.Add("href", Convert.ToString(dvprg[h]["PageName"]));
                        ahref.InnerText = Convert.ToString(dvprg[h]["ReportName"]);
                        li.Controls.Add(ahref);
                    }
                }
                else
                {
                    MasterList.Visible = false;
                }


                ds.Tables[1].DefaultView.RowFilter = " HeaderName='Operation'";
                dvprg = ds.Tables[1].DefaultView;
                if (dvprg.Count > 0)
                {
                    OperationList.Visible = true;
                    for (int h = 0; h < dvprg.Count; h++)
                    {
                        HtmlGenericControl li1 = new HtmlGenericControl("li");
                        // Add menu items
                        tabs2.Controls.Add(li1);
                        tabs2.Attributes.Add("style", "background-color: #F0F0F0;box-shadow: 0px 0px 8px #999999; -moz-box-shadow: 0px 0px 10px #999999;-webkit-box-shadow: 0px 0px 10px #999999;border: 1px solid #D9D9D9;border-radius: 0px 15px 0px 15px;");
                        HtmlGenericControl ahref1 = new HtmlGenericControl("a");
                        // Add link to menu items
                        ahref1.Attributes.Add("target", "_blank");
                        ahref1.Attributes.Add("href", Convert.ToString(dvprg[h]["PageName"]));
                        ahref1.InnerText = Convert.ToString(dvprg[h]["ReportName"]);
                        li1.Controls.Add(ahref1);
                    }
                }
                else
                {
                    OperationList.Visible = false;
                }

                // Same pattern as above, filling tabs3 from the 'Report' rows.
                ds.Tables[1].DefaultView.RowFilter = " HeaderName='Report'";
                dvprg = ds.Tables[1].DefaultView;
                if (dvprg.Count > 0)
                {
                    ReportList.Visible = true;
                    for (int h = 0; h < dvprg.Count; h++)
                    {
                        HtmlGenericControl li1 = new HtmlGenericControl("li");
                        // Add menu items
                        tabs3.Controls.Add(li1);
                        tabs3.Attributes.Add("style", "background-color: #F0F0F0;box-shadow: 0px 0px 8px #999999; -moz-box-shadow: 0px 0px 10px #999999;-webkit-box-shadow: 0px 0px 10px #999999;border: 1px solid #D9D9D9;border-radius: 0px 15px 0px 15px;");
                        HtmlGenericControl ahref1 = new HtmlGenericControl("a");
                        // Add link to menu items
                        ahref1.Attributes.Add("target", "_blank");
                        ahref1.Attributes.Add("href", Convert.ToString(dvprg[h]["PageName"]));
                        ahref1.InnerText = Convert.ToString(dvprg[h]["ReportName"]);
                        li1.Controls.Add(ahref1);
                    }
                }
                else
                {
                    ReportList.Visible = false;
                }

                // Same pattern, filling tabs4. With the seeded rows this list gets up to six chart
                // links, limited to the rights codes this user or group holds.
                ds.Tables[1].DefaultView.RowFilter = " HeaderName='Charts'";
                dvprg = ds.Tables[1].DefaultView;
                if (dvprg.Count > 0)
                {
                    ChartList.Visible = true;
                    for (int h = 0; h < dvprg.Count; h++)
                    {
                        HtmlGenericControl li1 = new HtmlGenericControl("li");
                        // Add menu items
                        tabs4.Controls.Add(li1);
                        tabs4.Attributes.Add("style", "background-color: #F0F0F0;box-shadow: 0px 0px 8px #999999; -moz-box-shadow: 0px 0px 10px #999999;-webkit-box-shadow: 0px 0px 10px #999999;border: 1px solid #D9D9D9;border-radius: 0px 15px 0px 15px;");
                        HtmlGenericControl ahref1 = new HtmlGenericControl("a");
                        // Add link to menu items
                        ahref1.Attributes.Add("target", "_blank");
                        ahref1.Attributes.Add("href", Convert.ToString(dvprg[h]["PageName"]));
                        ahref1.InnerText = Convert.ToString(dvprg[h]["ReportName"]);
                        li1.Controls.Add(ahref1);
                    }
                }
                else
                {
                    ChartList.Visible = false;
                }

            }
        }
        catch
        {
            // Any failure in seeding or in the menu query goes up to the page. The hover styles
            // below are then never added.
            throw;
        }

        LiteralControl styleHolderHover = new LiteralControl();
        // Hover and border rules are written into an inline style block using the theme color, so
        // menus match the header bar. Unlike the bar style, this block is added on every request,
        // including postbacks.
        styleHolderHover.Text = "<style type=\"text/css\" rel=\"stylesheet\">#showmenupages .has-sub ul li:hover a\r\n                                                {\r\ncolor:lightyellow;\r\n                                                    background-color:" + mastmenupagecolor + ";\r\n\r\n                                                }\r\n#showmenupages .has-sub ul li a\r\n        {\r\nborder-bottom: 1px dotted " + mastmenupagecolor + ";\r\n}\r\nul li\r\n{\r\n  border-bottom: 1px dotted " + mastmenupagecolor + ";\r\n            border-right: 1px dotted " + mastmenupagecolor + ";\r\n}\r\nul li:hover\r\n        {\r\ncolor:lightyellow;\r\n background-color:" + mastmenupagecolor + ";\r\nborder-radius:5px;\r\n}\r\na:hover\r\n        {\r\ncolor:lightyellow;\r\n}\r\n                                                </style>\r\n                                                ";
        // This needs the content page to have a server-side head element, because Page.Header is
        // where the block is added.
        this.Page.Header.Controls.Add(styleHolderHover);
    }

    /// <summary>
    /// Entry Sublink Check
    /// </summary>
    private void EntryCheck()
    {
        DataTable dtbl = BuildTable();
        try
        {
            for (int i = 0; i < dtbl.Rows.Count; i++)
            {
                StringBuilder sbsql = new StringBuilder();
                string RightsCode = Convert.ToString(dtbl.Rows[i]["RightsCode"]);
                // The UPDATE rewrites every column except Rights_Code. Any edit made to these rows
                // in the database is replaced by the BuildTable values on the next page load.
                sbsql.Append("IF Exists (select Rights_Code from Security_Rights_Details where  Rights_Code ='" + RightsCode + "') Update Security_Rights_Details set ModuleName ='" + Convert.ToString(dtbl.Rows[i]["Module"]) + "',HeaderName='" + Convert.ToString(dtbl.Rows[i]["Header"]) + "' ,ReportId='" + Convert.ToString(dtbl.Rows[i]["ReportId"]) + "' ,ReportName='" + Convert.ToString(dtbl.Rows[i]["ReportName"]) + "' ,PageName='" + Convert.ToString(dtbl.Rows[i]["PageName"]) + "' ,HelpURL='" + Convert.ToString(dtbl.Rows[i]["HelpPage"]) + "' ,PagePriority='" + Convert.ToString(dtbl.Rows[i]["PagePriority"]) + "' ,HeaderPriority='" + Convert.ToString(dtbl.Rows[i]["HeaderPriority"]) + "' where Rights_Code ='" + RightsCode + "' ELSE insert into Security_Rights_Details (ModuleName ,HeaderName ,Rights_Code ,ReportId ,ReportName ,PageName ,HelpURL ,PagePriority ,HeaderPriority ) values ('" + Convert.ToString(dtbl.Rows[i]["Module"]) + "','" + Convert.ToString(dtbl.Rows[i]["Header"]) + "','" + RightsCode + "','" + Convert.ToString(dtbl.Rows[i]["ReportId"]) + "','" + Convert.ToString(dtbl.Rows[i]["ReportName"]) + "','" + Convert.ToString(dtbl.Rows[i]["PageName"]) + "','" + Convert.ToString(dtbl.Rows[i]["HelpPage"]) + "','" + Convert.ToString(dtbl.Rows[i]["PagePriority"]) + "','" + Convert.ToString(dtbl.Rows[i]["HeaderPriority"]) + "')");
                da.update_method_wo_parameter(sbsql.ToString(), "Text");
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Returns the fixed list of chart pages as a table with untyped columns, so the numbers are
    /// stored as text. Rights codes run 1201 to 1206 with ReportId "C" plus the code, PagePriority
    /// 1 to 6, and HeaderPriority 4 for all six.
    /// </summary>
    private DataTable BuildTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("RightsCode");
        dt.Columns.Add("Module");
        dt.Columns.Add("Header");
        dt.Columns.Add("ReportId");
        dt.Columns.Add("ReportName");
        dt.Columns.Add("PageName");
        dt.Columns.Add("HelpPage");
        dt.Columns.Add("PagePriority");
        dt.Columns.Add("HeaderPriority");

        dt.Rows.Add(1201, "Charts", "Charts", "C1201", "Staff Cut-Off Chart", "staffcutoffchart.aspx", "HelpUrl.html", 1, 4);
        dt.Rows.Add(1202, "Charts", "Charts", "C1202", "Student Attendance Chart", "attendancechart.aspx", "HelpUrl.html", 2, 4);
        dt.Rows.Add(1203, "Charts", "Charts", "C1203", "Degree & Departmentwise Chart", "deg_dept_chart.aspx", "HelpUrl.html", 3, 4);
        dt.Rows.Add(1204, "Charts", "Charts", "C1204", "Testwise & Subjectwise Chart", "test_subject_chart.aspx", "HelpUrl.html", 4, 4);
        dt.Rows.Add(1205, "Charts", "Charts", "C1205", "Arrear Chart", "arrearresult.aspx", "HelpUrl.html", 5, 4);
        dt.Rows.Add(1206, "Charts", "Charts", "C1206", "Overall Result with Internal and External Marks Comparison", "OverallResultwithinternalexternal.aspx", "HelpUrl.html", 6, 4);

        return dt;
    }

    /// <summary>
    /// Logout handler. It records the sign-out for the current entry when one is in session, then
    /// clears the session and the forms cookie.
    /// </summary>
    protected void lb2_Click(object sender, EventArgs e)
    {
        if (Session["Entry_Code"] != null)
        {
            string Entry_Code = Session["Entry_Code"].ToString();
            da.userTimeOut(Entry_Code);
        }
        // Abandon only takes effect at the end of the request. Clear and RemoveAll empty the items
        // right away for the rest of this request.
        this.Session.Abandon();
        this.Session.Clear();
        this.Session.RemoveAll();
        FormsAuthentication.SignOut();
        // Passing false lets the request finish normally instead of ending it with an abort at the
        // redirect.
        Response.Redirect("~/Default.aspx", false);
    }
}
