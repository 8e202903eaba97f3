// ExitGames.Client.Photon.Hashtable の代役: 無いキーを引くと null を返す辞書
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { TryGetValue(key, out var value); return value; }
            set { base[key] = value; }
        }
    }
}
