/*
 * Lists categories of app files, with Other for anything unclassified.
 */
namespace SqliteDAO.Model.AppDataModel
{
    public enum AppType
    {
        Document,
        Photo,
        Audio,
        Video,
        Other
    }
}
