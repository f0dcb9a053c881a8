/*
 * Gives every registered tile a flat square mesh, a MeshFilter, an optional layer and a
 * MeshCollider. Meshes are built once per zoom level and cached in meshByZoom, so all tiles at one
 * zoom share a single Mesh through sharedMesh. OnInitialized must run before any tile registers,
 * because it creates that cache. The second UV channel is scaled by 2 to the power of
 * Constant.ZoneZoomLevel minus the tile zoom, so the zone grid stays the same size on the ground
 * at every zoom.
 */
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Unity.MeshGeneration.Enums;
using Mapbox.Unity.MeshGeneration.Factories;
using Mapbox.Unity.Utilities.DataContainers;
using UnityEngine;
using System.Collections.Generic;
using Mapbox.Unity;
using Mapbox.Map;
using System;
using Mapbox.Unity.Utilities;
using Mapbox.Unity.Utilities.Collections;

namespace Shearing
{
    [CreateAssetMenu(menuName = "Mapbox/Factories/Base Mesh Factory")]
    public class BaseMeshFactory : AbstractTileFactory
    {
        /// <summary>
        /// Applied only when this factory adds the MeshFilter; an empty or null name leaves the
        /// tile's layer unchanged.
        /// </summary>
        [SerializeField]
        private string tileLayerName;
        
        /// <summary>
        /// Side length of the quad in local units; the vertices sit at plus and minus half of it
        /// around the origin.
        /// </summary>
        [SerializeField]
        float _meshSize = 100;

        private Dictionary<int, Mesh> meshByZoom;
        internal override void OnInitialized()
        {
            
            meshByZoom = new Dictionary<int, Mesh>();
        }

        internal override void OnRegistered(UnityTile tile)
        {
            Progress++;
            SetTileMesh(tile);
            Progress--;
        }
        

        private void SetTileMesh(UnityTile tile)
        {
            if (tile.MeshFilter == null)
            {
                tile.gameObject.AddComponent<MeshFilter>();

                if (!string.IsNullOrEmpty(tileLayerName))
                {
                    tile.gameObject.layer = LayerMask.NameToLayer(tileLayerName);
                }
            }

            if (!meshByZoom.ContainsKey(tile.UnwrappedTileId.Z))
            {
                // If Constant.ZoneZoomLevel is two above the tile zoom, zoneCount is 4 and uv2
                // spans 0 to 4. If the tile zoom is one above it, the power is 0.5 and the int
                // cast gives 0.
                var mesh = CreateSimpleMesh((int)Mathf.Pow(2, Constant.ZoneZoomLevel - tile.UnwrappedTileId.Z));
                meshByZoom.Add(tile.UnwrappedTileId.Z, mesh);
            }
            tile.MeshFilter.sharedMesh = meshByZoom[tile.UnwrappedTileId.Z];
            


            // A collider is added only when the tile has none.
            if (tile.Collider == null)
            {
                tile.gameObject.AddComponent<MeshCollider>();
            }
        }

        /// <summary>
        /// The quad lies in the XZ plane at y = 0 with upward normals. uv spans 0 to 1 and uv2
        /// spans 0 to zoneCount. The triangles (0,2,3) and (0,3,1) wind clockwise when seen from
        /// +Y, which Unity treats as the front face, so the quad is visible from above.
        /// </summary>
        private Mesh CreateSimpleMesh(int zoneCount)
        {
            var mesh = new Mesh();

            Vector3[] vertices = new Vector3[4];
            vertices[0] = new Vector3(-_meshSize / 2, 0, -_meshSize / 2);
            vertices[1] = new Vector3(_meshSize / 2, 0, -_meshSize / 2);
            vertices[2] = new Vector3(-_meshSize / 2, 0, _meshSize / 2);
            vertices[3] = new Vector3(_meshSize / 2, 0, _meshSize / 2);

            Vector3[] normals = new Vector3[4];
            normals[0] = normals[1] = normals[2] = normals[3] = Vector3.up;

            Vector2[] uv = new Vector2[4];
            uv[0] = new Vector2(0f, 0f);
            uv[1] = new Vector2(1f, 0f);
            uv[2] = new Vector2(0f, 1f);
            uv[3] = new Vector2(1f, 1f);

            Vector2[] uv2 = new Vector2[4];
            uv2[0] = new Vector2(0f, 0f);
            uv2[1] = new Vector2(zoneCount, 0f);
            uv2[2] = new Vector2(0f, zoneCount);
            uv2[3] = new Vector2(zoneCount, zoneCount);

            int[] triangles = new int[6];
            triangles[0] = 0;
            triangles[1] = 2;
            triangles[2] = 3;
            triangles[3] = 0;
            triangles[4] = 3;
            triangles[5] = 1;


            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.uv2 = uv2;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();

            return mesh;
        }
        internal override void OnUnregistered(UnityTile tile)
        {
            
        }
    }
}
