/*
 * Data asset that maps drum notes to their normal sprite, pressed sprite and tint.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Zenravo.Puzzles
{
    [CreateAssetMenu(fileName = "NewDrumTheme", menuName = "Zenravo/Puzzles/Drum Theme")]
    public class DrumTheme : ScriptableObject
    {
        [System.Serializable]
        public struct DrumAsset
        {
            public int Note;
            public Sprite NormalSprite;
            public Sprite PressedSprite;
            public Color Tint;
        }

        public List<DrumAsset> Assets;

        public DrumAsset GetAsset(int note)
        {
            // Returns the first entry with a matching note. With no match it returns a default
            // DrumAsset with null sprites.
            return Assets.FirstOrDefault(x => x.Note == note);
        }
    }
}
