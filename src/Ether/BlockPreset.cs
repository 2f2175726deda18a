/*
 * Describes one block preset: its layout type, a primary and two additional terrains, and a
 * starting rotation. A default BlockPreset has every field at zero, which reads as INVALID, NONE
 * and NONE.
 */
namespace Ether
{
    using SharedTypes;

    public struct BlockPreset
    {
        public BlockType blockType;

        public TerrainType primary;
        public TerrainType additionalFirst;
        public TerrainType additionalSecond;

        public RotationType initialRotation;
    }
}
