<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="DorriNex.Web.UI.SqlPage" ValidateRequest="false" %>
<%@ Import Namespace="DorriNex" %>
<%@ Import Namespace="DorriNex.File" %>
<script runat="server">
    void UpFile_Click(object sender, EventArgs e)
    {
        UpFile up = new UpFile();
        up.ValueChange(Server.MapPath("~/upload"), 1024 * 1024, ".txt,.jpg,.png,.gif");
        bool ok = up.Up(fileInput, fileName.Text);
        AlertHandleSucess(ok, result, "上传文件", "扩展名或大小不符合要求！");
        savedPath.Text = ok ? "upload/" + up.path : "";
    }

    void UpImage_Click(object sender, EventArgs e)
    {
        UpImage up = new UpImage();
        UpImage.ImgValue v = new UpImage.ImgValue();
        v.filePath = Server.MapPath("~/upload");
        v.fileSize = 4 * 1024 * 1024;
        v.allowExtensions = new string[] { ".jpg", ".png", ".gif" };
        v.showWaterMark = waterMark.Checked;
        v.waterMarkType = waterMarkType.SelectedValue;
        v.waterMarkText = waterMarkText.Text;
        v.waterMarkImgPath = waterMarkImgPath.Text;
        v.waterMarkPosition = waterMarkPosition.SelectedValue;
        v.haveThumb = haveThumb.Checked;
        v.thumbType = thumbType.SelectedValue;
        v.thumbW = int.Parse(thumbW.Text);
        v.thumbH = int.Parse(thumbH.Text);
        v.thumbPath = Server.MapPath("~/upload/thumb");
        up.ValueChange(v);
        bool ok = up.Up(imgInput, imgName.Text);
        AlertHandleSucess(ok, result, "上传图片");
        savedPath.Text = ok ? "upload/" + up.path : "";
    }

    void Delete_Click(object sender, EventArgs e)
    {
        new Delete(Server.MapPath("~/upload/") + System.IO.Path.GetFileName(deleteName.Text));
        Alert("已删除 " + deleteName.Text, "Default.aspx");
    }

    void Mail_Click(object sender, EventArgs e)
    {
        Mail mail = new Mail(mailServer.Text, mailUser.Text, mailPwd.Text, mailReceiver.Text, mailTitle.Text, mailContent.Text);
        AlertHandleSucess(mail.Send(), result, "发送邮件");
    }
</script>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <asp:Literal ID="result" runat="server" />
    <p>保存位置：<asp:Literal ID="savedPath" runat="server" /></p>

    <fieldset><legend>上传文件（.txt .jpg .png .gif，最大 1M）</legend>
        <input type="file" id="fileInput" runat="server" />
        文件名（不带扩展名）<asp:TextBox ID="fileName" runat="server" Text="file1" />
        <asp:Button ID="upFile" runat="server" Text="上传文件" OnClick="UpFile_Click" />
    </fieldset>

    <fieldset><legend>上传图片（.jpg .png .gif，最大 4M）</legend>
        <input type="file" id="imgInput" runat="server" />
        文件名 <asp:TextBox ID="imgName" runat="server" Text="img1" /><br />
        <asp:CheckBox ID="waterMark" runat="server" Text="水印" Checked="true" />
        <asp:DropDownList ID="waterMarkType" runat="server"><asp:ListItem Value="T">文字</asp:ListItem><asp:ListItem Value="I">图片</asp:ListItem></asp:DropDownList>
        文字 <asp:TextBox ID="waterMarkText" runat="server" Text="DorriNex" />
        图片 <asp:TextBox ID="waterMarkImgPath" runat="server" Text="~/mark.png" />
        <asp:DropDownList ID="waterMarkPosition" runat="server"><asp:ListItem>TL</asp:ListItem><asp:ListItem>TR</asp:ListItem><asp:ListItem Selected="True">BR</asp:ListItem><asp:ListItem>BL</asp:ListItem></asp:DropDownList><br />
        <asp:CheckBox ID="haveThumb" runat="server" Text="缩略图" Checked="true" />
        <asp:DropDownList ID="thumbType" runat="server"><asp:ListItem>HW</asp:ListItem><asp:ListItem>W</asp:ListItem><asp:ListItem>H</asp:ListItem><asp:ListItem>Cut</asp:ListItem></asp:DropDownList>
        宽 <asp:TextBox ID="thumbW" runat="server" Text="100" />
        高 <asp:TextBox ID="thumbH" runat="server" Text="100" />
        <asp:Button ID="upImage" runat="server" Text="上传图片" OnClick="UpImage_Click" />
    </fieldset>

    <fieldset><legend>删除已上传的文件</legend>
        文件名（带扩展名）<asp:TextBox ID="deleteName" runat="server" />
        <asp:Button ID="delete" runat="server" Text="删除" OnClick="Delete_Click" />
    </fieldset>

    <fieldset><legend>发送邮件</legend>
        服务器 <asp:TextBox ID="mailServer" runat="server" Text="127.0.0.1" />
        用户 <asp:TextBox ID="mailUser" runat="server" Text="site@example.org" />
        密码 <asp:TextBox ID="mailPwd" runat="server" TextMode="Password" />
        收件人 <asp:TextBox ID="mailReceiver" runat="server" Text="someone@example.org" /><br />
        标题 <asp:TextBox ID="mailTitle" runat="server" Text="你好" /><br />
        <asp:TextBox ID="mailContent" runat="server" TextMode="MultiLine" Text="&lt;b&gt;来自 DorriNex 的邮件&lt;/b&gt;" />
        <asp:Button ID="sendMail" runat="server" Text="发送" OnClick="Mail_Click" />
    </fieldset>
</asp:Content>
