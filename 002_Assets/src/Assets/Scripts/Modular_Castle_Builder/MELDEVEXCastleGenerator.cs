/*
 * Builds a random castle layout as a 2D grid of tiles for placing modular pieces. GenerateCastle
 * fills a grid with empty tiles and stamps rectangular InnerCastle rooms near the centre. It then
 * runs ordered passes that surround the rooms with walls, put towers or edge walls on outside
 * corners, turn inner wall corners into edge walls, cut one two-tile entry and give each wall,
 * entry and edge wall a facing direction. Each pass reads the tile types written by the earlier
 * ones, so their order matters. Every neighbour lookup goes through getTile, which returns null
 * past the grid edge.
 */
using UnityEngine;
using System;
using Random = System.Random;

namespace MELDEVEX.CastleGenerator {
    /// <summary>
    /// Holds only the six size parameters. Each GenerateCastle call builds a fresh grid and random
    /// source, so one instance can be reused.
    /// </summary>
    [Serializable]
    public sealed class CastleGenerator{
        /// <summary>
        /// Room count bounds, both inclusive, because GenerateCastle passes maxRoomAmount + 1 to
        /// Random.Next, whose upper bound is exclusive. Random.Next throws if the minimum exceeds
        /// that bound.
        /// </summary>
        public int minRoomAmount;
        public int maxRoomAmount;
        /// <summary>
        /// Bounds for each room side before GenerateCastle snaps it to the form 3k + 2.
        /// </summary>
        public int minRoomSize;
        public int maxRoomSize;

        /// <summary>
        /// Grid dimensions. x is the first array index and y the second, and a larger y means Top
        /// in getTile.
        /// </summary>
        public int gridSizeX;
        public int gridSizeY;

        /// <summary>
        /// Used to input all the different parameters.
        /// </summary>
        /// <param name="minRoomAmount">The minimum number of rooms in the grid</param>
        /// <param name="maxRoomAmount">The maximum number of rooms in the grid</param>
        /// <param name="minRoomSize">The smallest possible room size</param>
        /// <param name="maxRoomSize">The largest possible room size</param>
        /// <param name="gridSizeX">The x-dimensional size of the grid</param>
        /// <param name="gridSizeY">The y-dimensional size of the grid</param>
		public CastleGenerator(int minRoomAmount, int maxRoomAmount, int minRoomSize, int maxRoomSize, int gridSizeX, int gridSizeY)
		{
            this.minRoomAmount = minRoomAmount;
            this.maxRoomAmount = maxRoomAmount;
            this.minRoomSize = minRoomSize;
            this.maxRoomSize = maxRoomSize;
            this.gridSizeX = gridSizeX;
            this.gridSizeY = gridSizeY;
		}

        /// <summary>
        /// This is the default constructor.
        /// </summary>
        public CastleGenerator(){
        }

        /// <summary>
        /// The main component to the castle generator.
        /// </summary>
        /// <param name="complex">If this argument is set to false, a more basic castle is returned (T/F)</param>
        /// <returns>The generated castle</returns>
        public Tile[,] GenerateCastle(bool complex){
            // Every cell starts as None and stores its own coordinates, so later passes can write
            // back through a neighbour's x and y.
            Tile[,] castle = new Tile[gridSizeX, gridSizeY];
            for (int x = 0; x < gridSizeX; x++){
                for (int y = 0; y < gridSizeY; y++){
                    castle[x, y] = new Tile(Tile.TileType.None, x, y);
                }
            }
            // A new default-seeded System.Random is created on each call, so repeated calls give
            // different layouts.
            Random rd = new Random();

            // Stays (0,0) until the first room is placed. In complex mode only the first room goes
            // through the centred branch, so every later room is offset by the first room's size.
            Int2 previousRoomSize = new Int2(0, 0);
            int roomAmount = rd.Next(minRoomAmount, maxRoomAmount + 1);
            for (int i = 0; i < roomAmount; i++){
                int roomGridSize_x = rd.Next(minRoomSize, maxRoomSize + 1);
                int roomGridSize_y = rd.Next(minRoomSize, maxRoomSize + 1);
                // Snaps each side down to a multiple of three and adds two, giving sides of 2, 5,
                // 8 and so on. For example, a roll of 7 gives 6 + 2 = 8, and a roll of 4 gives 3 +
                // 2 = 5.
                roomGridSize_x = ((int) Math.Floor(roomGridSize_x / 3f) * 3) + 2;
                roomGridSize_y = ((int) Math.Floor(roomGridSize_y / 3f) * 3) + 2;
                // Non-complex mode centres every room, so the rooms overlap into the shape of the
                // largest one. Complex mode centres only the first room.
                if (!complex || (previousRoomSize.x == 0 && previousRoomSize.y == 0)){
                    // Top-left corner that centres the room: a grid 20 wide and a room 8 wide give
                    // 10 - 4 = 6. This branch does no bounds check, so the snapped room size must
                    // fit inside the grid.
                    Int2 centerPos = new Int2((int) (castle.GetLength(0) * 0.5 - roomGridSize_x * 0.5f), (int) (castle.GetLength(1) * 0.5 - roomGridSize_y * 0.5f));
                    previousRoomSize = new Int2(roomGridSize_x, roomGridSize_y);
                    for (int x = 0; x < roomGridSize_x; x++){
                        for (int y = 0; y < roomGridSize_y; y++){
                            castle[centerPos.x + x, centerPos.y + y].type = Tile.TileType.InnerCastle;
                        }
                    }
                }
                else{
                    // Shifts the centred position on each axis by round(first room size × random)
                    // − 1, which ranges from −1 up to that size − 1. For example, grid 20, room 8,
                    // first room 5 and a draw of 0.4 give 6 + 2 − 1 = 7.
                    Int2 centerPos = new Int2((int) (castle.GetLength(0) * 0.5 - roomGridSize_x * 0.5f + ((int) Math.Round(previousRoomSize.x * rd.NextDouble()) - 1)), (int) (castle.GetLength(1) * 0.5 - roomGridSize_y * 0.5f + ((int) Math.Round(previousRoomSize.y * rd.NextDouble()) - 1)));
                    for (int x = 0; x < roomGridSize_x; x++){
                        for (int y = 0; y < roomGridSize_y; y++){
                            int px = centerPos.x + x, py = centerPos.y + y;
                            // Offset rooms may hang over the edge, so cells outside the grid are
                            // skipped rather than written.
                            if (px < 0 || py < 0 || px >= castle.GetLength(0) || py >= castle.GetLength(1)) continue;
                            castle[px, py].type = Tile.TileType.InnerCastle;
                        }
                    }
                }
            }
            // Wall pass: every empty orthogonal neighbour of an inner cell becomes Wall. This
            // leaves a one-tile ring around the merged rooms, with gaps only at the diagonal
            // corners.
            for (int x = 0; x < gridSizeX; x++){
                for (int y = 0; y < gridSizeY; y++){
                    if (castle[x, y].type == Tile.TileType.InnerCastle){
                        Tile right = getTile(Direction.Right, ref castle, new Int2(x, y));
                        Tile left = getTile(Direction.Left, ref castle, new Int2(x, y));
                        Tile top = getTile(Direction.Top, ref castle, new Int2(x, y));
                        Tile bottom = getTile(Direction.Bottom, ref castle, new Int2(x, y));
                        if (right != null && right.type == Tile.TileType.None) castle[right.x, right.y].type = Tile.TileType.Wall;
                        if (left != null && left.type == Tile.TileType.None) castle[left.x, left.y].type = Tile.TileType.Wall;
                        if (top != null && top.type == Tile.TileType.None) castle[top.x, top.y].type = Tile.TileType.Wall;
                        if (bottom != null && bottom.type == Tile.TileType.None) castle[bottom.x, bottom.y].type = Tile.TileType.Wall;
                    }
                }
            }
            // Corner pass. It runs after the wall pass, so only diagonal cells that are still
            // empty change; these are the outer corners of the ring.
            for (int x = 0; x < gridSizeX; x++){
                for (int y = 0; y < gridSizeY; y++){
                    if (castle[x, y].type == Tile.TileType.InnerCastle){
                        Tile topRight = getTile(Direction.TopRight, ref castle, new Int2(x, y));
                        Tile topLeft = getTile(Direction.TopLeft, ref castle, new Int2(x, y));
                        Tile bottomRight = getTile(Direction.BottomRight, ref castle, new Int2(x, y));
                        Tile bottomLeft = getTile(Direction.BottomLeft, ref castle, new Int2(x, y));
                        if (topRight != null && topRight.type == Tile.TileType.None){
                            // A corner becomes Tower unless a Tower already sits in any of its
                            // eight neighbours; in that case it becomes EdgeWall. The scan runs x
                            // then y, so the first corner reached in a cluster gets the tower.
                            if (!surroundingTilesContains(Tile.TileType.Tower, ref castle, new Int2(topRight.x, topRight.y))) castle[topRight.x, topRight.y].type = Tile.TileType.Tower;
                            else castle[topRight.x, topRight.y].type = Tile.TileType.EdgeWall;
                        }
                        if (topLeft != null && topLeft.type == Tile.TileType.None){
                            if (!surroundingTilesContains(Tile.TileType.Tower, ref castle, new Int2(topLeft.x, topLeft.y))) castle[topLeft.x, topLeft.y].type = Tile.TileType.Tower;
                            else castle[topLeft.x, topLeft.y].type = Tile.TileType.EdgeWall;
                        }
                        if (bottomRight != null && bottomRight.type == Tile.TileType.None){
                            if (!surroundingTilesContains(Tile.TileType.Tower, ref castle, new Int2(bottomRight.x, bottomRight.y))) castle[bottomRight.x, bottomRight.y].type = Tile.TileType.Tower;
                            else castle[bottomRight.x, bottomRight.y].type = Tile.TileType.EdgeWall;
                        }
                        if (bottomLeft != null && bottomLeft.type == Tile.TileType.None){
                            if (!surroundingTilesContains(Tile.TileType.Tower, ref castle, new Int2(bottomLeft.x, bottomLeft.y))) castle[bottomLeft.x, bottomLeft.y].type = Tile.TileType.Tower;
                            else castle[bottomLeft.x, bottomLeft.y].type = Tile.TileType.EdgeWall;
                        }
                    }
                }
            }
            // Inner-corner pass: a Wall becomes EdgeWall when its four neighbours exist and
            // exactly one horizontal and one vertical neighbour are wall-like (Wall, Tower, Entry,
            // EdgeWall). Walls on the grid border are skipped because one of their neighbours is
            // null.
            for (int x = 0; x < gridSizeX; x++){
                for (int y = 0; y < gridSizeY; y++){
                    if (castle[x, y].type == Tile.TileType.Wall){
                        Tile right = getTile(Direction.Right, ref castle, new Int2(x, y));
                        Tile left = getTile(Direction.Left, ref castle, new Int2(x, y));
                        Tile top = getTile(Direction.Top, ref castle, new Int2(x, y));
                        Tile bottom = getTile(Direction.Bottom, ref castle, new Int2(x, y));
                        if (right != null && left != null && top != null && bottom != null){
                            // Changes go into the same grid being scanned, and EdgeWall counts as
                            // wall-like, so a conversion can affect the checks on later cells.
                            Tile.TileType[] array = {Tile.TileType.Wall, Tile.TileType.Tower, Tile.TileType.Entry, Tile.TileType.EdgeWall};
                            if (Array.IndexOf(array, right.type) != -1 && Array.IndexOf(array, left.type) == -1 && Array.IndexOf(array, top.type) != -1 && Array.IndexOf(array, bottom.type) == -1) castle[x, y].type = Tile.TileType.EdgeWall;
                            if (Array.IndexOf(array, right.type) != -1 && Array.IndexOf(array, left.type) == -1 && Array.IndexOf(array, top.type) == -1 && Array.IndexOf(array, bottom.type) != -1) castle[x, y].type = Tile.TileType.EdgeWall;
                            if (Array.IndexOf(array, right.type) == -1 && Array.IndexOf(array, left.type) != -1 && Array.IndexOf(array, top.type) == -1 && Array.IndexOf(array, bottom.type) != -1) castle[x, y].type = Tile.TileType.EdgeWall;
                            if (Array.IndexOf(array, right.type) == -1 && Array.IndexOf(array, left.type) != -1 && Array.IndexOf(array, top.type) != -1 && Array.IndexOf(array, bottom.type) == -1) castle[x, y].type = Tile.TileType.EdgeWall;
                        }
                    }
                }
            }
            // Entry pass: tries up to 10000 random cells and stops at the first Wall that has a
            // Wall beside it, turning both into Entry. If no attempt hits such a pair, the castle
            // has no entry.
            int attemptsLeft = 10000;
            while (attemptsLeft > 0){
                attemptsLeft--;
                int x = rd.Next(0, castle.GetLength(0)), y = rd.Next(0, castle.GetLength(1));
                if (castle[x, y].type == Tile.TileType.Wall){
                    Tile right = getTile(Direction.Right, ref castle, new Int2(x, y));
                    Tile left = getTile(Direction.Left, ref castle, new Int2(x, y));
                    Tile top = getTile(Direction.Top, ref castle, new Int2(x, y));
                    Tile bottom = getTile(Direction.Bottom, ref castle, new Int2(x, y));
                    // Right, Left, Top and Bottom are tried in that order, so the partner tile is
                    // the first Wall neighbour in that order.
                    if (right != null && right.type == Tile.TileType.Wall){
                        castle[x, y].type = Tile.TileType.Entry;
                        castle[right.x, right.y].type = Tile.TileType.Entry;
                        break;
                    }
                    if (left != null && left.type == Tile.TileType.Wall){
                        castle[x, y].type = Tile.TileType.Entry;
                        castle[left.x, left.y].type = Tile.TileType.Entry;
                        break;
                    }
                    if (top != null && top.type == Tile.TileType.Wall){
                        castle[x, y].type = Tile.TileType.Entry;
                        castle[top.x, top.y].type = Tile.TileType.Entry;
                        break;
                    }
                    if (bottom != null && bottom.type == Tile.TileType.Wall){
                        castle[x, y].type = Tile.TileType.Entry;
                        castle[bottom.x, bottom.y].type = Tile.TileType.Entry;
                        break;
                    }
                }
            }
            // Facing pass: each Wall or Entry points away from its inner neighbour, e.g. an inner
            // tile on the right gives Left. Later checks overwrite earlier ones, so with several
            // inner neighbours the last match wins. Tiles with no match keep the default Top.
            for (int x = 0; x < gridSizeX; x++){
                for (int y = 0; y < gridSizeY; y++){
                    Tile right = getTile(Direction.Right, ref castle, new Int2(x, y));
                    Tile left = getTile(Direction.Left, ref castle, new Int2(x, y));
                    Tile top = getTile(Direction.Top, ref castle, new Int2(x, y));
                    Tile bottom = getTile(Direction.Bottom, ref castle, new Int2(x, y));
                    if (castle[x, y].type == Tile.TileType.Wall || castle[x, y].type == Tile.TileType.Entry){
                        if (right != null && right.type == Tile.TileType.InnerCastle) castle[x, y].direction = Direction.Left;
                        if (left != null && left.type == Tile.TileType.InnerCastle) castle[x, y].direction = Direction.Right;
                        if (top != null && top.type == Tile.TileType.InnerCastle) castle[x, y].direction = Direction.Bottom;
                        if (bottom != null && bottom.type == Tile.TileType.InnerCastle) castle[x, y].direction = Direction.Top;
                    }
                    else if (castle[x, y].type == Tile.TileType.EdgeWall){
                        // Edge walls first take a diagonal facing from two inner neighbours. The
                        // four checks against None run after these and override them for outer
                        // corners.
                        if (right != null && top != null && right.type == Tile.TileType.InnerCastle && top.type == Tile.TileType.InnerCastle) castle[x, y].direction = Direction.BottomLeft;
                        if (right != null && bottom != null && right.type == Tile.TileType.InnerCastle && bottom.type == Tile.TileType.InnerCastle) castle[x, y].direction = Direction.TopLeft;
                        if (left != null && bottom != null && left.type == Tile.TileType.InnerCastle && bottom.type == Tile.TileType.InnerCastle) castle[x, y].direction = Direction.TopRight;
                        if (left != null && top != null && left.type == Tile.TileType.InnerCastle && top.type == Tile.TileType.InnerCastle) castle[x, y].direction = Direction.BottomRight;
                        if (right != null && top != null && right.type == Tile.TileType.None && top.type == Tile.TileType.None) castle[x, y].direction = Direction.BottomLeft;
                        if (right != null && bottom != null && right.type == Tile.TileType.None && bottom.type == Tile.TileType.None) castle[x, y].direction = Direction.TopLeft;
                        if (left != null && bottom != null && left.type == Tile.TileType.None && bottom.type == Tile.TileType.None) castle[x, y].direction = Direction.TopRight;
                        if (left != null && top != null && left.type == Tile.TileType.None && top.type == Tile.TileType.None) castle[x, y].direction = Direction.BottomRight;
                    }
                }
            }
            return castle;
        }

        /// <summary>
        /// Gets the neighbouring tile in a direction, or null if it lies outside the matrix.
        /// </summary>
        /// <param name="d">Direction</param>
        /// <param name="tiles">Tile matrix</param>
        /// <param name="pos">Tile position</param>
        /// <returns>The tile in a certain direction</returns>
        public Tile getTile(Direction d, ref Tile[,] tiles, Int2 pos){
            // An index outside the array throws IndexOutOfRangeException, and the empty catch
            // swallows it, so the result stays null. Every pass treats null as off the grid. The
            // ref parameter is only read.
            Tile returnTile = null;
            try{
                switch (d){
                    case Direction.Top:
                        returnTile = tiles[pos.x, pos.y + 1];
                        break;
                    case Direction.TopRight:
                        returnTile = tiles[pos.x + 1, pos.y + 1];
                        break;
                    case Direction.Right:
                        returnTile = tiles[pos.x + 1, pos.y];
                        break;
                    case Direction.BottomRight:
                        returnTile = tiles[pos.x + 1, pos.y - 1];
                        break;
                    case Direction.Bottom:
                        returnTile = tiles[pos.x, pos.y - 1];
                        break;
                    case Direction.BottomLeft:
                        returnTile = tiles[pos.x - 1, pos.y - 1];
                        break;
                    case Direction.Left:
                        returnTile = tiles[pos.x - 1, pos.y];
                        break;
                    case Direction.TopLeft:
                        returnTile = tiles[pos.x - 1, pos.y + 1];
                          break;
                }
            }
            catch{
            }
            return returnTile;
        }

        /// <summary>
        /// Helper method.
        /// </summary>
        bool surroundingTilesContains(Tile.TileType type, ref Tile[,] tiles, Int2 pos){
            // Walks all eight Direction values, so diagonals are checked too; directions that fall
            // off the grid give null and are skipped.
            foreach (Direction d in (Direction[]) Enum.GetValues(typeof (Direction))){
                Tile tile = getTile(d, ref tiles, pos);
                if (tile != null && tile.type == type) return true;
            }
            return false;
        }

        /// <summary>
        /// One grid cell. x and y repeat its own array index, so tiles returned by getTile can be
        /// written back into the grid.
        /// </summary>
        [Serializable]
        public sealed class Tile{
            public TileType type;
            public int x;
            public int y;
            /// <summary>
            /// Set only by the facing pass; tiles it never sets keep Top, the enum's first value.
            /// </summary>
            public Direction direction;

            public Tile(TileType type, int x, int y){
                this.type = type;
                this.x = x;
                this.y = y;
            }

            // For serializablity reasons
            public Tile(){
            }

            /// <summary>
            /// Rooms are stamped before any walls, and later passes change only None cells, plus
            /// Wall into EdgeWall or Entry.
            /// </summary>
            public enum TileType{
                None,
                InnerCastle,
                Wall,
                EdgeWall,
                Tower,
                Entry,
            }
        }

        /// <summary>
        /// Plain pair of integers, used both for grid positions and for room sizes.
        /// </summary>
        [Serializable]
        public struct Int2{
            public int x, y;

            public Int2(int x, int y){
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Enum.GetValues in surroundingTilesContains uses this order as it stands. In getTile, Top
        /// is y + 1 and Right is x + 1.
        /// </summary>
        public enum Direction{
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft,
            Left,
            TopLeft
        }
    }
}
