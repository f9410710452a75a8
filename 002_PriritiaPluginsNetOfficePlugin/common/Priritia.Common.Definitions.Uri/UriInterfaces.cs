namespace Priritia.Common.Definitions.Uri
{
    /// <summary>
    /// Marks the URI of a sub-source (store or folder).
    /// </summary>
    public interface ISubSourceUri
    {
    }

    /// <summary>
    /// Marks the id of a sub-source: the last part of its URI.
    /// </summary>
    public interface ISubSourceId
    {
    }

    /// <summary>
    /// Marks the URI of a document.
    /// </summary>
    public interface IDocumentUri
    {
    }

    /// <summary>
    /// Marks the id of a document.
    /// </summary>
    public interface IDocumentId
    {
    }

    /// <summary>
    /// Marks the URI of a sub-document (attachment or occurrence).
    /// </summary>
    public interface ISubDocumentUri
    {
    }

    /// <summary>
    /// Identifies a sub-document within its document; ToString gives its text form.
    /// </summary>
    public interface ISubDocumentId
    {
    }
}
