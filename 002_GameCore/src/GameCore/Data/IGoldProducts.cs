using System.Collections.Generic;
using GameCore.Data.ProfileModel;

namespace GameCore.Data
{
    /// <summary>
    /// The gold packs on offer, as last sent by the server.
    /// </summary>
    public interface IGoldProducts
    {
        IEnumerable<GoldProduct> Products { get; }
    }
}
