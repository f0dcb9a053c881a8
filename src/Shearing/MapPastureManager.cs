/*
 * Keeps the list of known pastures from server queries and turns it into what the map shows.
 * Responses are parsed into Pasture objects and merged into allPastures; ReCalculateVisiblePasture
 * then picks a spaced-out subset for a zoom and buckets it by map tile in tilePastureDic.
 * RequestDisplayPasture reads one tile's bucket to show or hide pasture views, drawing them from a
 * pool of PastureController objects. RequestDisplayDebris places debris sprites between the world
 * origin and nearby pasture views found by a physics overlap. Initial must run first, as it
 * creates the parent transforms and hooks the map event that triggers the first visibility pass.
 */
using System;
using System.Collections.Generic;
using Mapbox.Unity.Utilities;
using UnityEngine;
using Mapbox.Utils;
using Mapbox.Map;
using UnityEngine.EventSystems;
using SimpleJson;
using System.Linq;
using DG.Tweening;

namespace Shearing
{
    public class MapPastureManager : IMapSceneSystem
    {        
        private MyMapSystem _myMapSystem;
        
        /// <summary>
        /// The owner's pasture is kept at index 0 and an enemy added through TryRefreshPasture goes
        /// in at index 1 (at 0 while the list is empty), so both win the spacing pass in
        /// ReCalculateVisiblePasture, which keeps earlier entries first.
        /// </summary>
        private List<Pasture> allPastures = new List<Pasture>();

        /// <summary>
        /// Visible pasture sets cached per zoom level; OnMapZoomChanged reuses a cached set, and
        /// every load, refresh or replace clears them all.
        /// </summary>
        private Dictionary<int, HashSet<Pasture>> visiblePastures = new Dictionary<int, HashSet<Pasture>>();

        /// <summary>
        /// Visible pastures grouped by the tile holding them, at the map zoom current when they
        /// were computed.
        /// </summary>
        private Dictionary<UnwrappedTileId, List<Pasture>> tilePastureDic = new Dictionary<UnwrappedTileId, List<Pasture>>();

        private Transform pastureParent;

        private Transform debrisParent;

        /// <summary>
        /// Views now shown; Recycle moves a view from here into _inactivePastures, and
        /// CreatePasture takes pooled views back from there.
        /// </summary>
        private HashSet<PastureController> _activePastures = new HashSet<PastureController>();

        private Queue<PastureController> _inactivePastures = new Queue<PastureController>();

        /// <summary>
        /// Reused by each RequestDisplayDebris call to hold the overlap results.
        /// </summary>
        private Collider[] colliders;

        /// <summary>
        /// Horizontal world distance from the origin a pasture must exceed before debris is placed
        /// toward it.
        /// </summary>
        private const float maxOffsetInWorldSpace = 50;
        /// <summary>
        /// A debris point closer than this to another debris point or to a pasture is dropped.
        /// </summary>
        private const float DebrisOffsetInWorldSpace = 20;
        /// <summary>
        /// The owner's shown view, set by CreatePasture and cleared by Recycle.
        /// </summary>
        private PastureController myPastureController;
        private const float minPastureDistanceInWorldSpace = 300;
        private const float maxMoveOffsetInWorldSpace = 10;
        private bool isOk = true;

        public MapPastureManager(MyMapSystem myMapSystem, MapSceneManager mapSceneManager):base(mapSceneManager)
        {
            _myMapSystem = myMapSystem;
        }

        /// <summary>
        /// The stored owner pasture goes in at index 0, which the ordering of allPastures relies
        /// on; the first visibility pass waits for the map's OnInitialized event.
        /// </summary>
        public override void Initial()
        {
            pastureParent = CreatePastureParent();
            debrisParent = CreateDeBrisParent();
            if (GameInfo.Instance().myPasture!=null)
            {
                allPastures.Add(GameInfo.Instance().myPasture);
            }
            _myMapSystem.OnInitialized += OnMapZoomChanged;
            
        }

        /// <summary>
        /// Finds the parent by name or creates it under MapTerrain, so repeated calls share one
        /// object; MapTerrain must exist.
        /// </summary>
        Transform CreateDeBrisParent()
        {
            if (GameObject.Find("DebrisParent") == null)
            {
                GameObject debrisParent = new GameObject("DebrisParent");
                debrisParent.transform.parent = GameObject.Find("MapTerrain").transform;
                debrisParent.transform.localScale = Vector3.one;
            }            
            return GameObject.Find("DebrisParent").transform;
        }

        public override void Update()
        {

        }

        /// <summary>
        /// Destroying the parent also destroys every active and pooled pasture view beneath it.
        /// </summary>
        public override void Release()
        {
            GameObject.Destroy(pastureParent.gameObject);
            _myMapSystem.OnInitialized -= OnMapZoomChanged;
        }

        #region LoadPastures

        /// <summary>
        /// Only merges the results into allPastures without recomputing visibility, so new pastures
        /// appear after a later visibility pass.
        /// </summary>
        public void LoadPasturesInVisibleRange(string longitudeE, string longitudeW, string latitudeN, string latitudeS, int min, int max)
        {
            MessageManager.Instance().SendMessage(MessageType.GET_NEARBY_PASTURE,
                delegate (int code, List<JsonObject> list)
                {
                    if (code==200)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i]!=null)
                            {
                                Pasture pasture = GetPastureFromJsonObject(list[i]);
                                TryAddPasture(pasture);
                            }                          
                        }                      
                    }                 
                },
                new string[] { longitudeE, longitudeW, latitudeN, latitudeS,min.ToString(),max.ToString()
            });
        }

        public void LoadPasturesInRange(string longitudeE, string longitudeW, string latitudeN, string latitudeS, int min, int max ,Action onResult)
        {
            MessageManager.Instance().SendMessage(MessageType.GET_NEARBY_PASTURE,
                delegate (int code, List<JsonObject> list)
                {
                    if (code == 200)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i] != null)
                            {
                                Pasture pasture = GetPastureFromJsonObject(list[i]);
                                TryAddPasture(pasture);
                            }
                        }
                        // Clearing every zoom's cache and the tile buckets forces a full recompute
                        // for the current zoom; other zooms are rebuilt when OnMapZoomChanged next
                        // finds them missing.
                        visiblePastures.Clear();
                        tilePastureDic.Clear();
                        ReCalculateVisiblePasture(_myMapSystem.Zoom);
                        // Runs only when the reply code is 200.
                        onResult();
                    }
                },
                new string[] { longitudeE, longitudeW, latitudeN, latitudeS, min.ToString(), max.ToString()
            });
        }

        public void RefreshPasturesInRange(string longitudeE, string longitudeW, string latitudeN, string latitudeS, int min, int max, Action onResult)
        {
            Debug.LogWarning(longitudeE + ":" + longitudeW + ":" + latitudeN + ":" + latitudeS);
            MessageManager.Instance().SendMessage(MessageType.RESCAN_NEARBY_PASTURE,
                delegate (int code, List<JsonObject> list)
                    {
                        // A failed or empty reply keeps the current visibility, but onResult below
                        // still runs in every case.
                        if (code == 200 && list.Count!=0)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                if (list[i] != null)
                                {
                                    Pasture pasture = GetPastureFromJsonObject(list[i]);
                                    // Each returned pasture moves to the front of the list, behind
                                    // the owner's, so it wins the spacing pass over older entries.
                                    TryRefreshPasture(pasture);
                                }
                            }
                            visiblePastures.Clear();
                            tilePastureDic.Clear();
                            ReCalculateVisiblePasture(_myMapSystem.Zoom);                            
                        }
                        onResult();
                    },
                    new string[] { longitudeE, longitudeW, latitudeN, latitudeS, min.ToString(), max.ToString() });
        }

        #endregion

        #region DisplayPastures

        public void RequestDisplayDebris()
        {
            activePastureVec.Clear();
            AllDeBris.Clear();
            Vector2d playerWorldPos = GPSSystem.Instance().Location.toVector2dyx().GeoToWorldPosition(_myMapSystem.CenterMercator, _myMapSystem.WorldRelativeScale);
            Vector3 center = new Vector3(playerWorldPos.toVector2().x, 0, playerWorldPos.toVector2().y);
            float r = Constant.PlayerVisibleRadius(GameInfo.Instance().PlayerLevel);
            float zoneMercatorMeter = Constant.ZoneMercatorMeter();
            Vector2 meter = Conversions.LatLonToMeters(GPSSystem.Instance().Location.toVector2dyx()).toVector2();
            // Shifts the player north by the visible radius in Mercator meters. The shifted
            // point's world Y distance from the player is then used as the search radius.
            float y = meter.y + r* zoneMercatorMeter;
            Vector2 shiftedLatLon = Conversions.MetersToLatLon(new Vector2d(meter.x, y)).toVector2yx();
            Vector2d shiftedWorldPos = shiftedLatLon.toVector2dyx().GeoToWorldPosition(_myMapSystem.CenterMercator, GameObject.Find("MapTerrain").transform.lossyScale.x);
            float length = shiftedWorldPos.toVector2().y - playerWorldPos.toVector2().y;
            // Only colliders on the Pasture layer are found, within a sphere whose radius is 1.7
            // times that world length.
            colliders = Physics.OverlapSphere(center, length * 1.7f, 1 << LayerMask.NameToLayer("Pasture"));
            for (int i = 0; i < colliders.Length; i++)
            {
                // A pasture's collider named Main sits two levels below the pasture's root, whose
                // position is recorded.
                if (colliders[i].name=="Main")
                {
                    activePastureVec.Add(colliders[i].gameObject.transform.parent.parent.transform.position);
                }              
            }
            for (int i = 0; i < activePastureVec.Count; i++)
            {
                // Offset from the world origin. Example: a pasture at (120, 0, 40) lies about
                // 126.5 units out, beyond 50, so debris goes at (60, 0, 20), halfway there.
                Vector3 offset = activePastureVec[i] - Vector3.zero;
                if (new Vector2(offset.x, offset.z).magnitude>maxOffsetInWorldSpace)
                {
                    AllDeBris.Add(offset / 2);
                }
            }
            for (int i = 0; i < AllDeBris.Count; i++)
            {
                Vector3 point = AllDeBris[i];
                for (int j = i+1; j < AllDeBris.Count; j++)
                {
                    // A point is dropped when any later point lies within 20, so the last point of
                    // a cluster survives. Vector3.zero marks a drop; a kept point is never zero,
                    // since it lies over 25 units from the origin.
                    if (new Vector2(point.x - AllDeBris[j].x, point.z - AllDeBris[j].z).magnitude < DebrisOffsetInWorldSpace)
                    {
                        AllDeBris[i] = Vector3.zero;
                        break;
                    }
                }
                if (AllDeBris[i]==Vector3.zero)
                {
                    continue;
                }
                // Points within 20 of any pasture are dropped as well.
                for (int k = 0; k < activePastureVec.Count; k++)
                {
                    if (new Vector2(point.x - activePastureVec[k].x, point.z - activePastureVec[k].z).magnitude < DebrisOffsetInWorldSpace)
                    {
                        AllDeBris[i] = Vector3.zero;
                        break;
                    }
                }
            }
            // Removing from the end keeps the indices still to be visited valid.
            for (int i = AllDeBris.Count-1; i >=0; i--)
            {
                if (AllDeBris[i]==Vector3.zero)
                {
                    AllDeBris.RemoveAt(i);
                }
            }           
            CreateDebris(AllDeBris);
        }

        /// <summary>
        /// Pairs the i-th entry of the player's debris collection with the i-th position, stopping
        /// when either runs out; the sprite is picked by the entry's value and the object is named
        /// after its key.
        /// </summary>
        public void CreateDebris(List<Vector3> debrisPos)
        {
            for (int i = 0; i < GameInfo.Instance().myDebris.Count; i++)
            {
                if (i>=debrisPos.Count)
                {
                    break;
                }               
                GameObject debris = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Debris"), debrisParent);
                debris.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/PropertyImage/" + ((int)GameInfo.Instance().myDebris.ElementAt(i).Value).ToString());
                debris.name = GameInfo.Instance().myDebris.ElementAt(i).Key.ToString();
                debris.transform.position = debrisPos[i];
            }
        }

        /// <summary>
        /// Compares one tile's bucket with the shown views: views already in the bucket stay, views
        /// whose pasture lies in this tile but not in the bucket are recycled, and the rest of the
        /// bucket is created. Views in other tiles are left alone; with no bucket, every view in
        /// this tile is recycled.
        /// </summary>
        public void RequestDisplayPasture(UnwrappedTileId tileId)
        {
            HashSet<Pasture> displayPastures = null;
            if (tilePastureDic.ContainsKey(tileId))
            {
                displayPastures = new HashSet<Pasture>(tilePastureDic[tileId]);
            }
            // Recycling waits until after the loop because Recycle removes from _activePastures,
            // the set being iterated.
            List<PastureController> deactivePastures = new List<PastureController>();
            foreach (PastureController controller in _activePastures)
            {
                if (displayPastures!=null && displayPastures.Contains(controller.pasture))
                {
                    displayPastures.Remove(controller.pasture);
                    continue;
                }
                Vector2 gps = controller.pasture.Gps;
                Vector2d tileXY = Conversions.LatitudeLongitudeToTileId(gps.y, gps.x, tileId.Z);
                // Truncated to the containing tile, as ReCalculateVisiblePasture buckets it.
                if ((int)tileXY.x == tileId.X && (int)tileXY.y == tileId.Y)
                {
                    deactivePastures.Add(controller);
                }
            }

            if (displayPastures != null && displayPastures.Count>0)
            {
                foreach (var p in displayPastures)
                {
                    CreatePasture(p);
                }
            }
            if (deactivePastures.Count>0)
            {
                foreach (var p in deactivePastures)
                {
                    Recycle(p);
                }
            }
        }

        private PastureController CreatePasture(Pasture pasture)
        {
            // Placed at the pasture's world position on the ground plane, with y = 0.
            Vector2d vector2d = pasture.Gps.toVector2dyx().GeoToWorldPosition(_myMapSystem.CenterMercator, _myMapSystem.WorldRelativeScale);
            Vector3 pos = new Vector3(vector2d.toVector2().x, 0, vector2d.toVector2().y);
            PastureController controller = null;
            // A pooled view is reused when one is available; otherwise a new prefab instance is
            // created.
            if (_inactivePastures.Count > 0)
            {
                controller = _inactivePastures.Dequeue();
            }

            if (controller == null)
            {
                controller = PastureController.Create(pos + new Vector3(0, 0, 0), pasture, pastureParent);
            }
            controller.gameObject.SetActive(true);
            controller.transform.position = pos;
            controller.pasture = pasture;
            controller.UpdateInfo();
            // Each show starts at scale 4 and eases up to 6 over half a second with an overshoot.
            controller.transform.localScale = Vector3.one * 4;
            controller.transform.DOScale(Vector3.one * 6, 0.5f).SetEase(Ease.OutBack);
            if ((controller.pasture.NickName==GameInfo.Instance().nickName))
            {
                // Only the owner's view runs the wool timer and is remembered for ReplaceMyPasture
                // and Recycle.
                controller.CheckShearWool();
                myPastureController = controller;

                if (GameInfo.Instance().myPasture.Durability == 0)
                {
                    CommonPageManager.ShowErrorMessage("牧场完全损坏，捣乱和攻击获得的收益下降50%！", 1, delegate (GameObject go) { });
                }
            }
            _activePastures.Add(controller);

            return controller;
        }

        private void Recycle(PastureController controller)
        {
            // Rejects a view that is not shown, so no view enters the pool twice.
            if (controller == null || !_activePastures.Contains(controller))
            {
                Debug.LogError("错误！！无法回收非预期的牧场");
                return;
            }

            controller.gameObject.SetActive(false);
            _activePastures.Remove(controller);
            // A pooled view may be reused for another pasture, so it is no longer the owner's.
            if (controller == myPastureController)
            {
                myPastureController = null;
            }
            _inactivePastures.Enqueue(controller);

        }
        #endregion

        #region MapPastures

        /// <summary>
        /// Contains decides duplicates; GetPastureFromJsonObject has already removed any stored
        /// entry with the same Id.
        /// </summary>
        private void TryAddPasture(Pasture pasture)
        {
            if (allPastures.Contains(pasture))
            {
                return;
            }            
            // The owner's pasture goes back to index 0, from where GetPastureFromJsonObject dropped
            // the stored copy.
            allPastures.Insert(pasture.NickName == GameInfo.Instance().nickName ? 0 : allPastures.Count, pasture);

        }

        /// <summary>
        /// The old owner view is destroyed rather than pooled. Requires a non-empty allPastures,
        /// since index 0 is replaced; with a null pasture only the view is removed and onResult
        /// does not run.
        /// </summary>
        public void ReplaceMyPasture(Pasture pasture, Action onResult)
        {
            if (myPastureController!=null)
            {
                _activePastures.Remove(myPastureController);
                GameObject.Destroy(myPastureController.gameObject);
            }
            
            if (pasture!=null)
            {
                allPastures.Remove(allPastures[0]);
                allPastures.Insert(0, pasture);
                visiblePastures.Clear();
                tilePastureDic.Clear();
                ReCalculateVisiblePasture(_myMapSystem.Zoom);
                if (onResult!=null)
                {
                    onResult();
                }
            }          
        }

        /// <summary>
        /// Puts the pasture right behind the owner's so it wins the spacing pass, then recomputes
        /// the current zoom.
        /// </summary>
        public void TryAddEnemyPasture(Pasture pasture, Action onResult)
        {
            TryRefreshPasture(pasture);
            visiblePastures.Clear();
            tilePastureDic.Clear();
            ReCalculateVisiblePasture(_myMapSystem.Zoom);
            if (onResult != null)
            {
                onResult();
            }
        }

        private void TryRefreshPasture(Pasture pasture)
        {
            if (allPastures.Contains(pasture))
            {
                allPastures.Remove(pasture);
            }
            if (pasture.NickName == GameInfo.Instance().nickName)
            {
                allPastures.Insert(0, pasture);
            }
            else
            {
                // Index 1 keeps it behind the owner's pasture; an empty list takes it at 0.
                allPastures.Insert(Math.Min(1, allPastures.Count), pasture);
            }
        }

        /// <summary>
        /// Computes a zoom's visible set only once; later calls at that zoom reuse the cache until
        /// a load, refresh or replace clears it.
        /// </summary>
        private void OnMapZoomChanged()
        {
            int zoom = _myMapSystem.Zoom;
            if (!visiblePastures.ContainsKey(zoom))
            {
                ReCalculateVisiblePasture(zoom);
            }
        }

        /// <summary>
        /// Greedy spacing pass in list order: a candidate is kept only if no pasture kept before it
        /// lies within 290 Mercator meters, so earlier entries win.
        /// </summary>
        private void ReCalculateVisiblePasture(int zoom)
        {
            if (visiblePastures.ContainsKey(zoom))
            {
                visiblePastures[zoom].Clear();
            }
            else
            {
                visiblePastures.Add(zoom, new HashSet<Pasture>());
            }
            HashSet<Pasture> visiblePasture = visiblePastures[zoom];
            for (int i = 0; i < allPastures.Count; i++)
            {
                Pasture candidate = allPastures[i];
                if (visiblePasture.Contains(candidate))
                {
                    continue;
                }
                bool bVisible = true;
                foreach (Pasture pasture in visiblePasture)
                {
                    double distance = 0;
                    Vector2d dir = Conversions.LatLonToMeters(pasture.Gps.toVector2dyx()) - Conversions.LatLonToMeters(candidate.Gps.toVector2dyx());
                    distance = dir.magnitude;
                    if (distance < 290)
                    {
                        bVisible = false;
                        break;
                    }
                    else if (distance < 300)
                    {
                        // The push is in the same meters as the thresholds above: onto the 300 ring.
                        Vector2d pos = Conversions.LatLonToMeters(pasture.Gps.toVector2dyx()) - (dir.normalized * 300);
                        
                        // This rewrites the Pasture's own Gps, so the shift holds for the
                        // remaining checks and later passes. Example: a candidate 295 m east of a
                        // kept pasture ends up 300 m east of it.
                        candidate.Gps = Conversions.MetersToLatLon(pos).toVector2yx();
                    }
                }
                if (bVisible)
                {
                    visiblePasture.Add(candidate);
                    // Buckets use the map's current zoom, not the zoom argument, and the tile
                    // index is the truncated tile coordinate.
                    Vector2d tileXY = Conversions.LatitudeLongitudeToTileId(candidate.Gps.y, candidate.Gps.x, _myMapSystem.Zoom);
                    UnwrappedTileId tileID = new UnwrappedTileId(_myMapSystem.Zoom, (int)tileXY.x, (int)tileXY.y);
                    if (!tilePastureDic.ContainsKey(tileID))
                    {
                        tilePastureDic.Add(tileID, new List<Pasture>());
                    }
                    if (!tilePastureDic[tileID].Contains(candidate))
                    {                      
                        tilePastureDic[tileID].Add(candidate);
                    }                    
                }
            }
        }

        #endregion

        private List<Vector3> activePastureVec = new List<Vector3>();
        private List<Vector3> AllDeBris = new List<Vector3>();
        /// <summary>
        /// Returns the live set itself, not a copy.
        /// </summary>
        public HashSet<PastureController> GetAllPastureController()
        {
            return _activePastures;
        }
        /// <summary>
        /// Found by name or created under MapTerrain like CreateDeBrisParent, but its scale is not
        /// reset.
        /// </summary>
        private Transform CreatePastureParent()
        {
            if (GameObject.Find("PastureParent") == null)
            {
                GameObject pastureParent = new GameObject("PastureParent");
                pastureParent.transform.parent = GameObject.Find("MapTerrain").transform;
            }
            return GameObject.Find("PastureParent").transform;
        }

        private Pasture GetPastureFromJsonObject(JsonObject obj)
        {
            bool isShield = false;
            string nickName = obj["nickName"].ToString();
            int lv = Convert.ToInt32(obj["level"]);
            int pastureId = Convert.ToInt32(obj["id"].ToString());
            float longitude = Convert.ToSingle(obj["longitude"]);
            float latitude = Convert.ToSingle(obj["latitude"]);
            int durability = Convert.ToInt32(obj["durability"]);
            // The shield is on only while protectionTime lies in the future; without the key it
            // stays off.
            if (obj.ContainsKey("protectionTime"))
            {
                DateTime dateTime = DateTime.Parse(obj["protectionTime"].ToString());
                if ((dateTime - DateTime.Now).TotalHours <= 0)
                {
                    isShield = false;
                }
                else
                {
                    isShield = true;
                    Debug.Log(nickName + "有防护罩！");
                }
            }
            JsonObject buildingsJsonobj = null;
            if (obj["buildings"] != null)
            {
                // buildings arrives as a JSON string and is parsed on its own. Keys 1 to 5 give
                // the gun, city wall, fence, warehouse and meadow levels, and a missing key keeps
                // level 1.
                buildingsJsonobj = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(obj["buildings"].ToString());
            }
            int gunnerLevel = 1;//大炮的初始等级
            int wareHouseLevel = 1;  //库房等级
            int meadowLevel = 1;//草地等级
            int fenceLevel = 1;
            int cityWallLevel = 1; //城墙
            if (buildingsJsonobj != null)
            {
                object levelValue;
                if (buildingsJsonobj.TryGetValue("1", out levelValue))
                {
                    gunnerLevel = Convert.ToInt32(levelValue.ToString());
                }
                if (buildingsJsonobj.TryGetValue("2", out levelValue))
                {
                    cityWallLevel = Convert.ToInt32(levelValue.ToString());
                }
                if (buildingsJsonobj.TryGetValue("3", out levelValue))
                {
                    fenceLevel = Convert.ToInt32(levelValue.ToString());
                }
				if (buildingsJsonobj.TryGetValue("4", out levelValue))
				{
					wareHouseLevel = Convert.ToInt32(levelValue.ToString());
				}
                if (buildingsJsonobj.TryGetValue("5", out levelValue))
                {
                    meadowLevel = Convert.ToInt32(levelValue.ToString());
                }
            }

            // Gps is stored as (longitude, latitude), which is why other methods read the latitude
            // from y.
            Pasture pasture = new Pasture(lv,
                                nickName,
                                new Vector2(longitude, latitude), durability,
                             new BigGun(gunnerLevel),
                             new CityWall(cityWallLevel),
                             new Fence(fenceLevel),
                             new WareHouse(wareHouseLevel),
                             new Meadow(meadowLevel), pastureId);
            pasture.IsShield = isShield;
            pasture.CityWall.Durability = Convert.ToInt32(obj["wallDurability"]);

            // Drops any stored pasture with the same Id, so the caller's add or refresh stores
            // this fresh copy; with no match, FirstOrDefault gives null.
            allPastures.Remove(allPastures.Where(a => a.Id == pasture.Id).FirstOrDefault());


            return pasture;
        }
    }
}
