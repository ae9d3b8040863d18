namespace PeldaNor
{
    /// <summary>
    /// Item kinds of the catalog, as the server sends them in "itemType".
    /// </summary>
    public enum CatalogItemType
    {
        Item = 0,
        Content = 100,
        Container = 200,
        Video = 300
    }

    /// <summary>
    /// Container kinds, as the server sends them in "containerType".
    /// </summary>
    public enum CatalogContainerType
    {
        Video = 10,
        Game = 20,
        VideoCategory = 30
    }

    /// <summary>
    /// One entry of the catalog tree: a content, a container of items or a video.
    /// </summary>
    public interface ICatalogItem
    {
        int ID { get; }
        string Title { get; }
        string EnglishTitle { get; }
        string ImageURL { get; }
        string LogoURL { get; }
        string SmallImageURL { get; }
        string DetailImageURL { get; }
        string Description { get; }
        string Link { get; }
        int Age { get; }
        bool IsNew { get; }
        CatalogItemType ItemType { get; }
    }
}
