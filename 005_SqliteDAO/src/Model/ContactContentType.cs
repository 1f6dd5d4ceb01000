namespace SqliteDAO.Model
{
    /// <summary>
    /// Phone is 0, so an unset field defaults to Phone.
    /// </summary>
    public enum ContactContentType
    {
        Phone,//电话
        Url,//网址
        Email,//邮箱
        Address,//地址
        IM,//IM
        Relation,//关系
        Anniversary//纪念日
    }
}
