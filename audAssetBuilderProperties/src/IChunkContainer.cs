namespace audAssetBuilderProperties
{
    using System.Collections.Generic;

    /// <summary>
    /// An element that holds named chunks: the bank itself and each built asset.
    /// </summary>
    public interface IChunkContainer
    {
        List<ChunkProperties> Chunks { get; }

        bool AddOrUpdateChunk(string name, int size);
    }
}
