/*
 * Loads a named Tiled map and turns it into a playable level: the constructor reads map properties
 * for gravity, next level and up to three background layers, builds an actor for each recognised
 * object in every object layer, optionally snaps each actor against nearby collision tiles, sorts
 * the actors by DrawSortOrder and puts the camera on the player. Each frame Update runs
 * BeginUpdate on every actor, then Update on every actor, then eases and clamps the camera. Draw
 * paints the backgrounds in screen space and then the tile layers and actors in map layer order
 * under the camera transform. FindCollision and IsTileBlocked give actors a swept, axis-by-axis
 * test against the shared "Collision" tile layer. The level expects exactly one Player object,
 * because several members read player without a null check.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using TiledLib;

using HalloweenGame.Actors;

namespace HalloweenGame
{
    /// <summary>
    /// Owns the map, the actor list, the camera and the player for one level, and is passed as
    /// "this" into every actor it creates so actors can call back into its collision queries.
    /// </summary>
    public class GameLevel
    {
        /// <summary>
        /// Used only when the map has no "Gravity" property, and it is scaled by the same factor as
        /// a map value later in the constructor.
        /// </summary>
        private const float DEFAULT_GRAVITY = 0.7f;
        /// <summary>
        /// Pulls a far (right or bottom) edge slightly inward before it is turned into a tile
        /// index, so an edge lying exactly on a tile boundary does not count the next tile as
        /// overlapped.
        /// </summary>
        public const float COLLISION_ADJUSTMENT = 0.001f;

        // Positive value is gravity accelerating downward (this should be the case in nearly all levels)
        // Negative value is gravity accelerating upward
        public float Gravity { get; protected set; }

        // Backgrounds
        private Texture2D bg0, bg1, bg2;
        /// <summary>
        /// Each flag turns true when the matching map property exists at all; its value is never
        /// read, so even a value of "false" enables looping.
        /// </summary>
        private bool bg0LoopX, bg1LoopX, bg2LoopX, bg0LoopY, bg1LoopY, bg2LoopY;
        /// <summary>
        /// The ±1000 defaults are wide enough that the parallax factor in DrawBackground is
        /// effectively unclamped unless the map sets its own limits.
        /// </summary>
        private float bg0MaxScaleFactor = 1000.0f;
        private float bg1MaxScaleFactor = 1000.0f;
        private float bg2MaxScaleFactor = 1000.0f;
        private float bg0MinScaleFactor = -1000.0f;
        private float bg1MinScaleFactor = -1000.0f;
        private float bg2MinScaleFactor = -1000.0f;

        /// <summary>
        /// Loaded once in the constructor, and read by every other member for tile sizes, map size
        /// and layers.
        /// </summary>
        private Map map;
        public Map Map { get { return map; } }

        /// <summary>
        /// Null until the constructor meets the "Player" object, which it uses to reject a second
        /// player.
        /// </summary>
        private Player player;

        // List of actors in our level
        public List<Actor> Actors { get; protected set; }

        /// <summary>
        /// May be null if the map has no layer named "Collision"; IsTileBlocked allows for that and
        /// treats every tile as open.
        /// </summary>
        private TileLayer collisionLayer;
        public TileLayer CollisionLayer { get { return collisionLayer; } }
        /// <summary>
        /// Set from the layer named "Action", but Draw finds that layer again by name rather than
        /// using this field.
        /// </summary>
        private MapObjectLayer actionLayer;
        public MapObjectLayer ActionLayer { get { return actionLayer; } }

        // The checkpoint the player last spawned at
        public string CurrentCheckpoint { get; protected set; }
        // Current level name
        public string CurrentLevel { get; protected set; }
        // Next level name (null unless level is complete)
        public string NextLevel { get; protected set; }
        // Level is complete if player got to trigger corresponding to level completion
        public bool LevelComplete { get { return player.LevelComplete; } }
        // Level is failed when player is dead
        public bool LevelFailed { get { return player.IsDead; } }
       
        // Game is done when finished final level
        public bool GameComplete { get { return player.GameComplete; } }

        // How many pumpkins did we collect
        public int PumpkinsCollected { get; set; }

        // Player
        public Player Player { get { return player; } }
        
        // Camera
        // This is our presentation surface area, so if the camera overflows on the world position the edge of the map, then
        // everything on the screen would be black
        private Camera camera = new Camera(1280, 720); // use sceen dimensions
        /// <summary>
        /// Zero here and never changed in this class, so the camera targets the player's position
        /// itself.
        /// </summary>
        private Vector2 cameraOffset = new Vector2(0, 0); // camera tracks this offset from the player
        public Camera Camera { get { return camera; } }

        /// <summary>
        /// Delegates with an empty checkpoint name.
        /// </summary>
        public GameLevel(string levelName, ContentManager contentManager)
            : this(levelName, "", contentManager)
        {
            // there is no checkpointName in this case
        }

        /// <summary>
        /// Every step runs in this order because later steps depend on earlier ones: the
        /// square-tile check guards the Drop code, which divides both axes by TileWidth, and the
        /// player must exist before the camera is placed.
        /// </summary>
        public GameLevel(string levelName, string checkpointName, ContentManager contentManager)
        {
            // The checkpointName argument is not stored; CurrentCheckpoint always starts empty.
            CurrentCheckpoint = "";
            // Content path is "Levels/" plus the level name, so levelName must match an asset
            // under that folder.
            map = contentManager.Load<Map>("Levels/" + levelName);
            // Only square tiles are accepted, because later code converts positions to tiles using
            // TileWidth alone.
            if (map.TileWidth != map.TileHeight)
                throw new Exception("Tile width and height must be the same.");

            // Set gravity for this level a little differently
            if (map.Properties["Gravity"] != null)
                Gravity = (float)map.Properties["Gravity"]; // set to custom level gravity value
            else
                Gravity = DEFAULT_GRAVITY; // set to default level gravity value
            
            // This is how we track of levels
            CurrentLevel = levelName;

            // No pumpkins initially collected
            PumpkinsCollected = 0;

            // Get the next level name if it's defined
            if (map.Properties["NextLevel"] != null)
                NextLevel = map.Properties["NextLevel"].RawValue;
            else
                NextLevel = null;

            // Set up the backgrounds for our level
            if (map.Properties["bg0"] != null)
                bg0 = contentManager.Load<Texture2D>("Graphics/Backgrounds/" + map.Properties["bg0"].RawValue);
            // Each background slot is optional; a missing property leaves its texture null, and
            // DrawBackground then skips that slot.
            if (map.Properties["bg1"] != null)
                bg1 = contentManager.Load<Texture2D>("Graphics/Backgrounds/" + map.Properties["bg1"].RawValue);
            if (map.Properties["bg2"] != null)
                bg2 = contentManager.Load<Texture2D>("Graphics/Backgrounds/" + map.Properties["bg2"].RawValue);

            // Presence checks only; see the note on the loop fields.
            if (map.Properties["bg0LoopX"] != null) bg0LoopX = true;
            if (map.Properties["bg1LoopX"] != null) bg1LoopX = true;
            if (map.Properties["bg2LoopX"] != null) bg2LoopX = true;
            if (map.Properties["bg0LoopY"] != null) bg0LoopY = true;
            if (map.Properties["bg1LoopY"] != null) bg1LoopY = true;
            if (map.Properties["bg2LoopY"] != null) bg2LoopY = true;

            // Set the max scale factors it defined
            if (map.Properties["bg0MaxScaleFactor"] != null) bg0MaxScaleFactor = (float)map.Properties["bg0MaxScaleFactor"];
            // A scale factor given in the map only limits the parallax ratio computed in
            // DrawBackground; it does not replace it.
            if (map.Properties["bg1MaxScaleFactor"] != null) bg1MaxScaleFactor = (float)map.Properties["bg1MaxScaleFactor"];
            if (map.Properties["bg2MaxScaleFactor"] != null) bg2MaxScaleFactor = (float)map.Properties["bg2MaxScaleFactor"];
            if (map.Properties["bg0MinScaleFactor"] != null) bg0MinScaleFactor = (float)map.Properties["bg0MinScaleFactor"];
            if (map.Properties["bg1MinScaleFactor"] != null) bg1MinScaleFactor = (float)map.Properties["bg1MinScaleFactor"];
            if (map.Properties["bg2MinScaleFactor"] != null) bg2MinScaleFactor = (float)map.Properties["bg2MinScaleFactor"];

            // Adjust the gravity from Tiled to our game values
            Gravity /= (1.0f / 3600.0f);

            // Set up the collision layer
            this.collisionLayer = (TileLayer)map.GetLayer("Collision");

            // Find the action layer
            this.actionLayer = (MapObjectLayer)map.GetLayer("Action");

            // Fresh list per level; it holds actors from every object layer, not only from the
            // "Action" layer.
            this.Actors = new List<Actor>();

            // Iterate over all map object layers for actors
            foreach (Layer layer in map.Layers)
            {
                // See if it's an Action Map Object Layer
                if (layer is MapObjectLayer)
                {
                    // Objects from every object layer are examined, so actors can be placed on any
                    // object layer in the map.
                    MapObjectLayer objectLayer = layer as MapObjectLayer;

                    // Iterate over all map objects in this Map Object Layer
                    foreach (MapObject mapObject in objectLayer.Objects)
                    {
                        // Stays null for any type not matched below, and such objects are skipped
                        // without error.
                        Actor actor = null;

                        // Look at each object type
                        Vector2 position = new Vector2(mapObject.Bounds.Center.X, mapObject.Bounds.Center.Y);

                        // Type matching is exact and case-sensitive.
                        if (mapObject.Type == "Player")
                        {
                            // A second Player object aborts loading with an exception.
                            if (player != null)
                                throw new Exception("Cannot have more than one Player per level");

                            // store the player actor
                            player = new Player(position, this, contentManager);
                            // The player's Pieces actor is added here, before the player itself is
                            // added at the end of this iteration.
                            this.Actors.Add(player.Pieces); // add the player to our actors list
                            actor = player;
                        }
                        else if (mapObject.Type == "Spider")
                        {
                            // Point-like actors are created at the centre of the object's bounds;
                            // area actors such as platforms, flame walls, spikes and regions get
                            // the full bounds rectangle.
                            actor = new Spider(position, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "Bat")
                        {
                            actor = new Bat(position, mapObject.Properties, this, contentManager);
                        }

                        else if (mapObject.Type == "MovingPlatform")
                        {
                            // Receives the whole bounds rectangle instead of the centre point.
                            actor = new MovingPlatform(mapObject.Bounds, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "Switch")
                        {
                            // Receives the centre point only, like the other point-like actors.
                            actor = new Switch(position, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "Door")
                        {
                            // Receives the centre point only, like the other point-like actors.
                            actor = new Door(position, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "FlameWall")
                        {
                            // Area actor: receives the full bounds rectangle.
                            actor = new FlameWall(mapObject.Bounds, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "Spikes")
                        {
                            // Area actor: receives the full bounds rectangle.
                            actor = new Spikes(mapObject.Bounds, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "Pumpkin")
                        {
                            // Receives the centre point only, like the other point-like actors.
                            actor = new Pumpkin(position, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "Coin")
                        {
                            // Receives the centre point only, like the other point-like actors.
                            actor = new Coin(position, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "TriggerRegion")
                        {
                            // Area actor: receives the full bounds rectangle.
                            actor = new TriggerRegion(mapObject.Bounds, mapObject.Properties, this, contentManager);
                        }
                        else if (mapObject.Type == "BatRegion")
                        {
                            // Area actor: receives the full bounds rectangle.
                            actor = new BatRegion(mapObject.Bounds, mapObject.Properties, this, contentManager);
                        }

                        // Direction, Drop and Name are applied the same way to every recognised
                        // type, including the player.
                        if (actor != null)
                        {
                            // Only the value "Left" gives Direction.Left; any other value gives
                            // Right, and without the property the actor keeps its own default.
                            if (mapObject.Properties["Direction"] != null)
                            {
                                if (mapObject.Properties["Direction"].RawValue == "Left")
                                    actor.Direction = Direction.Left;
                                else
                                    actor.Direction = Direction.Right;
                            }

                            // Drop moves the actor flush against the first solid tile in the named
                            // direction, scanning outward one tile row or column at a time across
                            // the tiles the actor spans. "Up", "Left" and "Right" are named; any
                            // other value scans downward. If nothing solid is found the actor
                            // stays where it was placed.
                            if (mapObject.Properties["Drop"] != null)
                            {
                                // w and h are the map size in tiles, used to bounds-check each
                                // candidate tile.
                                int tx, ty, h, w;
                                h = Map.Height;
                                w = Map.Width;

                                // Actor box corners in tile units. Example with 32-pixel tiles, an
                                // actor at (100, 50) sized 20x20: leftTop = (90, 40) / 32 = (2.81,
                                // 1.25) and rightBottom = (110, 60) / 32 = (3.44, 1.88), so it
                                // spans tile columns 2 to 3 and row 1.
                                Vector2 leftTop = (actor.Position - actor.Dimensions / 2.0f) / Map.TileWidth;
                                Vector2 rightBottom = (actor.Position + actor.Dimensions / 2.0f) / Map.TileWidth;

                                // Lets the outer loop stop once the inner loop has found a tile.
                                bool found = false;
                                // Upward scan starts at the row above the actor's top row and
                                // moves toward row 0.
                                if (mapObject.Properties["Drop"].RawValue == "Up")
                                {
                                    // Rows are tested nearest-first, so the first hit is the
                                    // closest ceiling.
                                    for (ty = (int)leftTop.Y - 1; ty >= 0; ty--)
                                    {
                                        // Tests each column the actor's width covers.
                                        for (tx = (int)leftTop.X; tx <= (int)rightBottom.X; tx++)
                                        {
                                            // The bounds checks keep actors that lie partly
                                            // outside the map from indexing past the tile array.
                                            if ((tx >= 0) && (ty >= 0) && (tx < w) && (ty < h) && (collisionLayer.Tiles[tx, ty] != null))
                                            {
                                                // Places the actor's top edge on the bottom edge of
                                                // the solid row, keeping X unchanged.
                                                actor.Move(new Vector2(actor.Position.X, (ty + 1) * Map.TileHeight + actor.Dimensions.Y / 2.0f));
                                                // Marks the hit so the outer row loop stops too.
                                                found = true;
                                                // Leaves the column loop at the first solid tile.
                                                break;
                                            }
                                        }
                                        // Stops the row scan after the first hit.
                                        if (found)
                                            break;

                                    }
                                }
                                else if (mapObject.Properties["Drop"].RawValue == "Left")
                                {
                                    // Leftward scan starts at the column left of the actor and
                                    // moves toward column 0.
                                    for (tx = (int)leftTop.X - 1; tx >= 0; tx--)
                                    {
                                        // Tests each row the actor's height covers.
                                        for (ty = (int)leftTop.Y; ty <= (int)rightBottom.Y; ty++)
                                        {
                                            // Same bounds guard as the upward scan.
                                            if ((tx >= 0) && (ty >= 0) && (tx < w) && (ty < h) && (collisionLayer.Tiles[tx, ty] != null))
                                            {
                                                // Places the actor's left edge on the right edge of
                                                // the solid column, keeping Y unchanged.
                                                actor.Move(new Vector2((tx + 1) * Map.TileWidth + actor.Dimensions.X / 2.0f, actor.Position.Y));
                                                // Marks the hit for the outer loop.
                                                found = true;
                                                // Leaves the row loop at the first solid tile.
                                                break;
                                            }
                                        }
                                        // Stops the column scan after the first hit.
                                        if (found)
                                            break;
                                    }
                                }
                                else if (mapObject.Properties["Drop"].RawValue == "Right")
                                {
                                    // Rightward scan runs from the column past the actor's right
                                    // edge to the map's last column.
                                    for (tx = (int)rightBottom.X + 1; tx < Map.Width; tx++)
                                    {
                                        // Tests each row the actor's height covers.
                                        for (ty = (int)leftTop.Y; ty <= (int)rightBottom.Y; ty++)
                                        {
                                            // Same bounds guard as the other scans.
                                            if ((tx >= 0) && (ty >= 0) && (tx < w) && (ty < h) && (collisionLayer.Tiles[tx, ty] != null))
                                            {
                                                // Places the actor's right edge on the left edge of
                                                // the solid column.
                                                actor.Move(new Vector2(tx * Map.TileWidth - actor.Dimensions.X / 2.0f, actor.Position.Y));
                                                // Marks the hit for the outer loop.
                                                found = true;
                                                // Leaves the row loop at the first solid tile.
                                                break;
                                            }
                                        }
                                        // Stops the column scan after the first hit.
                                        if (found)
                                            break;
                                    }
                                }
                                else
                                {
                                    // Downward scan, the default. In the example above, rows from
                                    // 2 downward are tested over columns 2 to 3.
                                    for (ty = (int)rightBottom.Y + 1; ty < Map.Height; ty++)
                                    {
                                        // Tests each column the actor's width covers.
                                        for (tx = (int)leftTop.X; tx <= (int)rightBottom.X; tx++)
                                        {
                                            // Same bounds guard as the other scans.
                                            if ((tx >= 0) && (ty >= 0) && (tx < w) && (ty < h) && (collisionLayer.Tiles[tx, ty] != null))
                                            {
                                                // Rests the actor's bottom on the top of the solid
                                                // row. In the example, a solid tile at row 4 gives Y
                                                // = 4 * 32 - 10 = 118, so the bottom edge sits at
                                                // 128.
                                                actor.Move(new Vector2(actor.Position.X, ty * Map.TileHeight - actor.Dimensions.Y / 2.0f));
                                                // Marks the hit for the outer loop.
                                                found = true;
                                                // Only the downward drop sets AutoDropped; the other
                                                // directions leave it untouched.
                                                actor.AutoDropped = true;
                                                // Leaves the column loop at the first solid tile.
                                                break;
                                            }
                                        }
                                        // Stops the row scan after the first hit.
                                        if (found)
                                            break;
                                    }
                                }
                            }

                            // The map object's name is copied onto the actor as it stands, even if
                            // it is empty.
                            actor.Name = mapObject.Name;
                            // Any actor added here is one of those updated and drawn every frame.
                            this.Actors.Add(actor);
                        }
                    }
                }
            }

            // Sort the actors by their DrawSortOrder so the things that draw in front are in front
            this.Actors.Sort(delegate(Actor a1, Actor a2)
            { return a1.DrawSortOrder.CompareTo(a2.DrawSortOrder); });

            // Set the camera up
            camera.Position = player.Position + cameraOffset;        
            // Keeps the first frame's view inside the map instead of centring on a player near an
            // edge. This and the line above need a Player object in the map.
            ClampCamera();

            // Do GC 
            GC.Collect();
        }

        /// <summary>
        /// Passes Cleanup on to every actor, in list order.
        /// </summary>
        public void Cleanup()
        {
            // Runs over the same list that Update and Draw use.
            foreach (Actor a in Actors)
            {
                // Each actor releases whatever it holds itself.
                a.Cleanup();
            }
        }

        /// <summary>
        /// Sweeps an axis-aligned box (centre position, full dimensions) along velocity against
        /// blocked tiles, X first and then Y from the X-corrected position. adjustedVelocity is
        /// shortened on each blocked axis so the box ends flush with the nearest blocking tile. The
        /// result is a flag set of the edges that hit (Right or Left, Down or Up), or None.
        /// </summary>
        public Direction FindCollision(Vector2 position, Vector2 dimensions, Vector2 velocity, out Vector2 adjustedVelocity)
        {
            // Flags are OR-ed in, so a diagonal move can report one horizontal and one vertical
            // edge together.
            Direction hitEdge = Direction.None;
            // An axis that is free or not moving keeps its original velocity.
            adjustedVelocity = velocity;

            // Reused for each axis; fields are always assigned before use inside each branch.
            Point tileMin, tileMax;
            // Lets do X motion here
            if (velocity.X > 0) // Moving right
            {
                // Determine sweep region tile range
                tileMin.X = (int)Math.Ceiling((position.X + dimensions.X / 2.0f - GameLevel.COLLISION_ADJUSTMENT) / Map.TileWidth);
                // Rows covered by the box's height; the bottom row is pulled in by
                // COLLISION_ADJUSTMENT so a box resting on a boundary doesn't test the row below.
                tileMin.Y = (int)((position.Y - dimensions.Y / 2.0f) / Map.TileHeight);
                // Column reached by the right edge after the move. Example with 32-pixel tiles: X
                // = 100, width 20, velocity 30 gives right edge 110, tileMin.X = ceil(109.999 /
                // 32) = 4 and tileMax.X = (int)(139.999 / 32) = 4.
                tileMax.X = (int)((position.X + dimensions.X / 2.0f - GameLevel.COLLISION_ADJUSTMENT + velocity.X) / Map.TileWidth);
                // Bottom row touched, with the same inward pull.
                tileMax.Y = (int)((position.Y + dimensions.Y / 2.0f - GameLevel.COLLISION_ADJUSTMENT) / Map.TileHeight);

                // Columns are scanned nearest-first, so the first blocked tile is the closest
                // wall.
                for (int x = tileMin.X; x <= tileMax.X; x++)
                {
                    // Tests every row the box covers.
                    for (int y = tileMin.Y; y <= tileMax.Y; y++)
                    {
                        // Tiles outside the map are never blocking, so actors can leave through
                        // map edges.
                        if ((x >= 0) && (y >= 0) && (x < Map.Width) && (y < Map.Height) && IsTileBlocked(x, y))
                        {
                            // Distance from the right edge to the wall's left face; in the
                            // example, a blocked column 4 gives 128 - 110 = 18.
                            adjustedVelocity.X = x * Map.TileWidth - (position.X + dimensions.X / 2.0f);
                            // Actor collides with tile at x,y
                            hitEdge |= Direction.Right;
                            // Pushes x past the loop's end so the outer loop ends after this
                            // break.
                            x = tileMax.X + 1; // Break out of this nested loop
                            // Leaves the row loop at the first blocked tile.
                            break;
                        }
                    }
                }
            }
            else if (velocity.X < 0) // Moving left
            {
                // Determine sweep region tile range
                tileMin.X = (int)((position.X - dimensions.X / 2.0f + velocity.X) / Map.TileWidth);
                // Rows covered by the box's height, as in the rightward case.
                tileMin.Y = (int)((position.Y - dimensions.Y / 2.0f) / Map.TileHeight);
                // First column strictly left of the one holding the left edge; the (int) cast
                // truncates toward zero, so negative positions round differently, but negative
                // indices are skipped by the bounds test anyway.
                tileMax.X = (int)(((position.X - dimensions.X / 2.0f) / Map.TileWidth) - 1);
                // Bottom row touched, pulled in by COLLISION_ADJUSTMENT.
                tileMax.Y = (int)((position.Y + dimensions.Y / 2.0f - GameLevel.COLLISION_ADJUSTMENT) / Map.TileHeight);

                // Walks from the nearest column outward to the leftmost column reached.
                for (int x = tileMax.X; x >= tileMin.X; x--)
                {
                    // Tests every row the box covers.
                    for (int y = tileMin.Y; y <= tileMax.Y; y++)
                    {
                        // Out-of-map tiles never block.
                        if ((x >= 0) && (y >= 0) && (x < Map.Width) && (y < Map.Height) && IsTileBlocked(x, y))
                        {
                            // Negative or zero distance from the left edge to the wall's right
                            // face.
                            adjustedVelocity.X = (x + 1) * Map.TileWidth - (position.X - dimensions.X / 2.0f);
                            // Actor collides with tile at x,y
                            hitEdge |= Direction.Left;
                            // Pushes x below tileMin.X so the outer loop ends after this break.
                            x = tileMin.X - 1; // Break out of this nested loop
                            // Leaves the row loop at the first blocked tile.
                            break;
                        }
                    }
                }
            }

            // Moves the local copy only, so the Y sweep tests the columns the box occupies after
            // the horizontal move.
            position.X += adjustedVelocity.X;

            // Now onto the Y axis
            if (velocity.Y > 0) // Moving down
            {
                // Determine sweep region tile range
                tileMin.X = (int)((position.X - dimensions.X / 2.0f) / Map.TileWidth);
                // First row at or below the bottom edge.
                tileMin.Y = (int)Math.Ceiling((position.Y + dimensions.Y / 2.0f - GameLevel.COLLISION_ADJUSTMENT) / Map.TileHeight);
                // Right column is pulled in so a box flush against a wall doesn't test that wall's
                // column.
                tileMax.X = (int)((position.X + dimensions.X / 2.0f - GameLevel.COLLISION_ADJUSTMENT) / Map.TileWidth);
                // Row reached by the bottom edge after the move.
                tileMax.Y = (int)((position.Y + dimensions.Y / 2.0f - GameLevel.COLLISION_ADJUSTMENT + velocity.Y) / Map.TileHeight);

                // Rows are scanned nearest-first, so the first hit is the closest floor.
                for (int y = tileMin.Y; y <= tileMax.Y; y++)
                {
                    // Tests every column the box covers.
                    for (int x = tileMin.X; x <= tileMax.X; x++)
                    {
                        // Out-of-map tiles never block.
                        if ((x >= 0) && (y >= 0) && (x < Map.Width) && (y < Map.Height) && IsTileBlocked(x, y))
                        {
                            // Distance from the bottom edge to the floor's top face.
                            adjustedVelocity.Y = y * Map.TileHeight - (position.Y + dimensions.Y / 2.0f);
                            // Actor collides with tile at x,y
                            hitEdge |= Direction.Down;
                            // Pushes y past the loop's end so the outer loop ends.
                            y = tileMax.Y + 1; // Break out of this nested loop
                            // Leaves the column loop at the first blocked tile.
                            break;
                        }
                    }
                }
            }
            else if (velocity.Y < 0) // Moving up
            {
                // Determine sweep region tile range
                tileMin.X = (int)((position.X - dimensions.X / 2.0f) / Map.TileWidth);
                // Row reached by the top edge after moving up.
                tileMin.Y = (int)((position.Y - dimensions.Y / 2.0f + velocity.Y) / Map.TileHeight);
                // Right column is pulled in, as in the downward case.
                tileMax.X = (int)((position.X + dimensions.X / 2.0f - GameLevel.COLLISION_ADJUSTMENT) / Map.TileWidth);
                // First row strictly above the one holding the top edge.
                tileMax.Y = (int)(((position.Y - dimensions.Y / 2.0f) / Map.TileHeight) - 1);
                // Walks from the nearest row upward.
                for (int y = tileMax.Y; y >= tileMin.Y; y--)
                {
                    // Tests every column the box covers.
                    for (int x = tileMin.X; x <= tileMax.X; x++)
                    {
                        // Out-of-map tiles never block.
                        if ((x >= 0) && (y >= 0) && (x < Map.Width) && (y < Map.Height) && IsTileBlocked(x, y))
                        {
                            // Negative or zero distance from the top edge to the ceiling's bottom
                            // face.
                            adjustedVelocity.Y = (y + 1) * Map.TileHeight - (position.Y - dimensions.Y / 2.0f);
                            // Actor collides with tile at x,y
                            hitEdge |= Direction.Up;
                            // Pushes y below tileMin.Y so the outer loop ends.
                            y = tileMin.Y - 1; // Break out of this nested loop
                            // Leaves the column loop at the first blocked tile.
                            break;
                        }
                    }
                }
            }

            // None means both axes kept their full velocity.
            return hitEdge;

        }

        /// <summary>
        /// A tile is blocked only when the collision layer exists, the index is inside it and that
        /// cell holds a tile.
        /// </summary>
        public bool IsTileBlocked(int x, int y)
        {
            // With no collision layer, nothing in the level is solid.
            if (collisionLayer == null)
                return false; // there are no blocks

            // Out-of-range indices report open space rather than throwing.
            if ((x < 0) || (y < 0) || (x >= collisionLayer.Width) || (y >= collisionLayer.Height))
                return false; // tile is out of bounds, but there are no block there

            // Any non-null tile counts as solid, whatever its graphic.
            return (collisionLayer.Tiles[x, y] != null);
        }

        /// <summary>
        /// Shifts the camera back so its view rectangle stays within the map's pixel area, then
        /// rounds to whole pixels.
        /// </summary>
        protected void ClampCamera()
        {
            // This thing is for limiting the camera so it doesn't go outside of level boundary

            Vector2 screenOffset = new Vector2();

            // The else-if means that when the map is narrower than the view, the left edge wins
            // and the view spills past the right edge.
            if (camera.TopLeft.X < 0)
                screenOffset.X = camera.TopLeft.X; // camera tries to move through left boundary
            else if (camera.BottomRight.X > Map.Width * Map.TileWidth)
                screenOffset.X = camera.BottomRight.X - Map.Width * Map.TileWidth; // camera tries to move through right boundary

            // Same rule vertically: the top edge wins on a map shorter than the view.
            if (camera.TopLeft.Y < 0)
                screenOffset.Y = camera.TopLeft.Y; // camera tries to move through top boundary
            else if (camera.BottomRight.Y > Map.Height * Map.TileHeight)
                screenOffset.Y = camera.BottomRight.Y - Map.Height * Map.TileHeight;  // camera tries to move through the bottom boundary

            // Subtracting the overshoot moves the camera by exactly the amount it crossed the
            // boundary.
            camera.Position -= screenOffset;
            
            // Fixed camera jitter.
            camera.Position = new Vector2((float)Math.Round(camera.Position.X), (float)Math.Round(camera.Position.Y));
        }

        /// <summary>
        /// Order matters: every actor's BeginUpdate runs before any actor's Update, so each actor
        /// starts the frame reset whatever the list order is.
        /// </summary>
        public void Update(float deltaSeconds)
        {
            // Begin updating all objects - reset, if there is a need
            foreach (Actor a in Actors)
            {
                // Runs for every actor before any Update call.
                a.BeginUpdate();
            }
            
            // Update with input and new forces accumulated from the last update
            foreach (Actor a in Actors)
            {
                // Actors run in draw-sort order, which is also their update order.
                a.Update(deltaSeconds);
            }

            // Interpolate camera towards entity
            if (player != null)
            {
                // Moves 10% of the remaining gap per call, independent of deltaSeconds: a
                // 100-pixel gap becomes 90, then 81.
                camera.Position += ((player.Position + cameraOffset) - camera.Position) * 0.1f;
            }
            // Clamping after the easing step keeps the view inside the map even while it is still
            // catching up.
            ClampCamera();
            
        }

        /// <summary>
        /// Draws one background layer in screen space, tiled to cover the 1280x720 view, offset by
        /// the camera for a parallax or looping effect.
        /// </summary>
        private void DrawBackground(SpriteBatch spriteBatch, Texture2D bg, bool loopX, bool loopY, float minScaleFactor, float maxScaleFactor)
        {
            // Empty background slots draw nothing.
            if (bg == null)
                return;

            // Stays zero (fixed background) unless one of the cases below sets it.
            Vector2 bgPosOffset = Vector2.Zero; 

            // Parallax is computed whenever at least one axis doesn't loop; a looping axis then
            // overwrites its share below.
            if (!loopX || !loopY)
            {
                // How far the camera's top-left can travel across the level; 1280 and 720 repeat
                // the camera size set in the field above.
                Vector2 maxLevelDimensions = new Vector2(
                        Map.Width * Map.TileWidth - 1280,
                        Map.Height * Map.TileHeight - 720
                    );

                // How far the background can shift before its far edge enters the view.
                Vector2 maxBackgroundShift = new Vector2(
                    bg.Width - 1280,
                    bg.Height - 720
                    );

                // Ratio of camera travel to background travel. Example: a 3200-pixel-wide level
                // and a 2000-pixel-wide background give 1920 / 720 = 2.67, so at the camera's far
                // limit of 1920 the background shifts 720 and its right edge meets the screen's.
                Vector2 bgScaleFactors;
                // A level or background no larger than the screen on this axis gives a factor of
                // 0, which keeps the background fixed.
                if (maxLevelDimensions.X <= 0 || maxBackgroundShift.X <= 0)
                {
                    bgScaleFactors.X = 0;
                }
                else
                {
                    // Applies the upper limit first, then the lower limit, so the lower limit wins
                    // if the map sets min above max.
                    bgScaleFactors.X = Math.Min(maxLevelDimensions.X / maxBackgroundShift.X, maxScaleFactor);
                    bgScaleFactors.X = Math.Max(bgScaleFactors.X, minScaleFactor);
                }

                // Same rule vertically.
                if (maxLevelDimensions.Y <= 0 || maxBackgroundShift.Y <= 0)
                {
                    bgScaleFactors.Y = 0;
                }
                else
                {
                    // Vertical ratio is clamped the same way.
                    bgScaleFactors.Y = Math.Min(maxLevelDimensions.Y / maxBackgroundShift.Y, maxScaleFactor);
                    bgScaleFactors.Y = Math.Max(bgScaleFactors.Y, minScaleFactor);
                }

                // A zero or negative factor (possible through a negative minimum) disables
                // scrolling on this axis instead of dividing by it.
                if (bgScaleFactors.X <= 0)
                {
                    bgPosOffset.X = 0;
                }
                else
                {
                    // Dividing by the factor makes the background scroll slower than the level
                    // when the factor is above 1.
                    bgPosOffset.X = camera.TopLeft.X / bgScaleFactors.X;
                }

                // Same guard vertically.
                if (bgScaleFactors.Y <= 0)
                {
                    bgPosOffset.Y = 0;
                }
                else
                {
                    // Vertical parallax offset.
                    bgPosOffset.Y = camera.TopLeft.Y / bgScaleFactors.Y;
                }
            }

            // Looping scrolls the background at full camera speed, wrapped to one texture width.
            if (loopX)
            {
                // Truncates the camera position to an int before the modulo.
                bgPosOffset.X = (int)camera.TopLeft.X % bg.Width;
            }
            // Vertical loop uses the texture height.
            if (loopY)
            {
                // Truncates the camera position before the modulo.
                bgPosOffset.Y = (int)camera.TopLeft.Y % bg.Height;
            }

            // i and j count copies across and down, starting at the offset corner.
            int i = 0; // tracks x draws
            // Row counter, advanced once per row.
            int j = 0; // tracks y draws
            // Holds the left edge of the next copy; the first row and column always draw.
            float bgx = 0;
            // After each row the next row's top edge is recomputed, and drawing stops once it
            // reaches the bottom of the screen.
            for (float bgy = 0f; bgy < 720; bgy = -bgPosOffset.Y + j * bg.Height)
            {
                // Each row restarts from the first column.
                i = 0;
                // Draws copies left to right until the next one would start past the right edge.
                for (bgx = 0f; bgx < 1280; bgx = -bgPosOffset.X + i * bg.Width)
                {
                    // Plain white tint draws the texture unchanged.
                    spriteBatch.Draw(
                        bg,
                        -bgPosOffset + new Vector2(i * bg.Width, j * bg.Height),
                        Color.White);
                    // Moves on to the next column.
                    i++;
                }
                // Moves on to the next row.
                j++;
            }
        }

        /// <summary>
        /// Backgrounds go first in their own batch without a transform; tile layers and actors then
        /// follow in the map's layer order.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Draw this whole GameLevel
            spriteBatch.Begin();

            // bg0 is drawn first, so bg1 and bg2 appear on top of it.
            DrawBackground(spriteBatch, bg0, bg0LoopX, bg0LoopY, bg0MinScaleFactor, bg0MaxScaleFactor);
            DrawBackground(spriteBatch, bg1, bg1LoopX, bg1LoopY, bg1MinScaleFactor, bg1MaxScaleFactor);
            DrawBackground(spriteBatch, bg2, bg2LoopX, bg2LoopY, bg2MinScaleFactor, bg2MaxScaleFactor);

            // Ends the screen-space batch before the camera-space batches below.
            spriteBatch.End();

            // Visible world rectangle, used to draw only the tiles on screen.
            Vector2 topLeft = camera.TopLeft;
            Vector2 bottomRight = camera.BottomRight;

            // First visible tile.
            Point tMin = new Point();
            // Tile index of the view's left edge, found by integer division.
            tMin.X = (int)topLeft.X / Map.TileWidth;
            tMin.Y = (int)topLeft.Y / Map.TileHeight;

            // One past the last visible tile.
            Point tMax = new Point();
            // The +1 covers the tile that is only partly on screen; the loops below use exclusive
            // bounds.
            tMax.X = (int)bottomRight.X / Map.TileWidth + 1;
            tMax.Y = (int)bottomRight.Y / Map.TileHeight + 1;

            // Layer order in the map decides what draws over what.
            for(int i = 0; i < Map.Layers.Count; i++)
            {
                // Tile and object layers are handled below; any other layer type is ignored.
                Layer layer = Map.Layers[i];

                // Tile layers are drawn in their own batch under the camera transform.
                if (layer is TileLayer)
                {
                    // Each tile layer gets its own batch, so a layer is fully drawn before the
                    // next one starts.
                    spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.AlphaBlend,
                    null, null, null, null,
                    camera.Transform); // camera transform places anything that is drawn relative to the camera

                    // Its name is checked next.
                    TileLayer tileLayer = layer as TileLayer;

                    // do nothing for collision layer
                    if (tileLayer.Name != "Collision")
                    {
                        // Only the visible range is walked; the bounds test below handles indices
                        // past the layer's edges.
                        for (int x = tMin.X; x < tMax.X; x++)
                        {
                            // Inner loop over the visible rows.
                            for (int y = tMin.Y; y < tMax.Y; y++)
                            {
                                // The visible range can reach outside the layer near map edges.
                                if ((x >= 0) && (y >= 0) && (x < tileLayer.Width) && (y < tileLayer.Height))
                                {
                                    // Cells may be empty.
                                    Tile tile = tileLayer.Tiles[x, y];

                                    // Empty cells are skipped.
                                    if (tile != null)
                                    {
                                        // Tiles are placed by grid index in world pixels, and the
                                        // camera transform maps them to the screen.
                                        Rectangle dest = new Rectangle(x * Map.TileWidth, y * Map.TileHeight, Map.TileWidth, Map.TileHeight);
                                        // The layer's opacity is applied as the tint's alpha.
                                        spriteBatch.Draw(tile.Texture, dest, tile.Source, new Color(Color.White, tileLayer.Opacity));
                                    }
                                }
                            }
                        }
                    }

                    // Closes this layer's batch before the next layer.
                    spriteBatch.End();
                }
                else if (layer is MapObjectLayer)
                {
                    // All actors, whichever object layer they came from, are drawn when this layer
                    // is reached; a map with no "Action" layer draws no actors.
                    if (layer.Name == "Action")
                    {
                        // draw actors here
                        foreach (Actor a in this.Actors)
                        {
                            // Called outside any Begin/End here, with the camera transform passed
                            // in.
                            a.Draw(spriteBatch, camera.Transform);
                        }   
                    }
                }
            }
        }

    }
}
