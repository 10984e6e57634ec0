/*
 * Defines the contract between the library and its callers. A store is opened and then gives a
 * root folder. Folders form a tree that is walked down through GetSubFolders and up through
 * ParentFolder. Each folder hands out its assets one at a time through a query position:
 * QueryAsset until null, and ResetQuery to start again. Assets convert themselves into buffers
 * that the caller creates and frees. The caller supplies progress, cancellation and logging.
 */
using System;
using System.Collections.ObjectModel;
using CalviNix;

namespace MIMEEngineIF
{
    //************************************************
    public enum AssetFolderType
    {
        kAssetFolderTypeAssets,
        /// <summary>
        /// In the tests, a folder is Email only when it holds messages; a mailbox directory without
        /// its mbox file is Assets.
        /// </summary>
        kAssetFolderTypeEmail
    }

    //************************************************
    public enum OperationResultCode
    {
        Completed,
        Canceled
    }

    //************************************************
    // handed in by the caller: the library implements none of these three
    public interface IProgressPresenter
    {
        /// <summary>
        /// The setter receives each progress label; in the tests, these are disk paths of folders
        /// scanned during OpenStore.
        /// </summary>
        String CurrentProgressLabel { get; set; }
    }

    public interface ICancelable
    {
        /// <summary>
        /// Polled by the library; true asks it to stop.
        /// </summary>
        Boolean Cancel();
    }

    /// <summary>
    /// Has no members, so it only passes the caller along.
    /// </summary>
    public interface ILogger
    {
    }

    //************************************************
    public interface IAsset : IDisposable
    {
        /// <summary>
        /// Appends to a buffer the caller owns and returns true on success.
        /// </summary>
        unsafe Boolean ConvertToMBOX(std.NativeStreamBuffer* mboxStream);
        unsafe Boolean ConvertToEML(std.NativeStreamBuffer* emlStream);
    }

    //************************************************
    public interface IAssetQueryResult : IDisposable
    {
        IAsset                  Asset           { get; }
        /// <summary>
        /// In the tests this is 1 for each .emlx message and the message's byte length for an mbox
        /// message; the sizes add up to QueryTotalAssetUnits.
        /// </summary>
        long                    AssetUnitSize   { get; }
    }

    //************************************************
    public interface IAssetFolder : IDisposable
    {
        AssetFolderType         FolderType      { get; }
        long                    ContentCount    { get; }
        String                  FolderName      { get; }
        String                  FullFolderPath  { get; }
        String                  FolderDiskPath  { get; }
        IAssetFolder            ParentFolder    { get; }
        IAssetStore             OwnerStore      { get; }

        ReadOnlyCollection<IAssetFolder> GetSubFolders();

        // used for connect/import operations
        long                    QueryTotalAssetUnits();
        /// <summary>
        /// Returns null once no asset is left; the caller disposes each result.
        /// </summary>
        IAssetQueryResult       QueryAsset();
        void                    ResetQuery();
    }

    //************************************************
    public interface IAssetFolderMutable : IAssetFolder
    {
        ReadOnlyCollection<IAssetFolderMutable> GetSubFoldersMutable();
        IAssetFolderMutable     CreateAssetFolder(String folderName, AssetFolderType folderType);
        Boolean                 DeleteAssetFolder(IAssetFolderMutable folderToDelete);
        CopyResult              CopyAssets(
            IAssetFolder       sourceFolder,
            IProgressPresenter progressPresenter,
            ILogger            logReport,
            ICancelable        cancelable);
    }

    //************************************************
    public interface IAssetStore : IDisposable
    {
        String                  StoreName       { get; }
        String                  StoreDiskPath   { get; }

        IAssetFolder            GetStoreRootFolder();
        /// <summary>
        /// Returns Canceled when the ICancelable asks to stop.
        /// </summary>
        OperationResultCode     OpenStore(
            IProgressPresenter progressPresenter,
            ICancelable        cancelable,
            Boolean            create,
            ILogger            logger);
        IAssetFolder            GetDefaultFolder(AssetFolderType folderType);
    }
}
