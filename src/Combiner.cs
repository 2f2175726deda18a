using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides static access to a simple combiner.
/// to use: first call <see cref="AddDynamicBatch"/> with list of 
///         gameobjects that shoud be combined in this batch
/// </summary>
public class Combiner : MonoBehaviour
{

    /// <summary>
    /// Values index _batchElements. BT_LAST is the element count, not a batch.
    /// </summary>
    private enum BATCH_TYPES
    {
        BT_DYNAMIC = 0,
        BT_OPAQUE,
        BT_WATER,
        BT_ALPHATEST,
        BT_LAST,
    };

    /// <summary>
    /// One merged mesh per shared texture. Storage is preallocated once at the MAX sizes, filled by
    /// AddMeshToBatch and pushed to the mesh by FlushBatchChanges.
    /// </summary>
    public class BatchElement
    {
        public GameObject batchGameObject = null;
        public Texture2D commonTexture = null;
        public Material commonMaterial = null;

        // current vertex index, unity (3.5) support only 64 k vertex index:(
        public int vertIdx = 0;
        // current triangle pseudo index
        public int triIdx = 0;
        /// <summary>
        /// Index of the first vertex for the next mesh. It is added to that mesh's triangle indices
        /// so they point into the shared vertex array. After a 24-vertex mesh, the next mesh's
        /// index 0 becomes 24.
        /// </summary>
        public int vertOffset = 0;
        // total vertex count
        public int vertCount = 0;
        // total triangle count
        public int triCount = 0;
        public Vector3[] vertPositions = null;
        public Vector2[] uvs = null;
        public Color[] colors = null;
        public int[]   trianglesRuntime = null;
        public List<GameObject> objectList = new List<GameObject>();
        public List<MeshFilter> meshList = new List<MeshFilter>();

        // allocate storage for triangles only on init
        public int[] trianglesStorage = new int[MAX_TRIS];

        /// <summary>
        /// Rewinds the counters but keeps meshList and the storage arrays, so a rebuild can refill
        /// the batch from meshList.
        /// </summary>
        public  void ResetBatchParams() 
        {
            vertIdx = 0; triIdx = 0;vertCount = 0; triCount = 0; 
            vertOffset = 0;
            trianglesRuntime = null;
            this.commonMaterial = null;
        }
        public  void Reset() 
        {
            this.ResetBatchParams();
            this.objectList.Clear();
            this.meshList.Clear();
        }
    };

    static bool enableBatching = false;
    /// <summary>
    /// Fixed capacity with no bounds check when filling. One batch must stay within these vertices
    /// and within MAX_TRIS index entries, or the writes throw IndexOutOfRangeException.
    /// </summary>
    private const int MAX_VERTICES = 32768;
    /// <summary>
    /// Counts index entries, not triangles: 48000 entries hold 16000 triangles.
    /// </summary>
    private const int MAX_TRIS     = 48000;

    /// <summary>
    /// One slot per BATCH_TYPES value. Every slot must hold an element with a commonTexture before
    /// GetBatchTypeByMaterial or FlushBatchChanges runs, since both dereference all slots.
    /// </summary>
    public static BatchElement[] _batchElements = new BatchElement[(int)BATCH_TYPES.BT_LAST];

    public Texture2D _dynamicSample;
    public Texture2D _opaqueSample;
    public Texture2D _waterSample;
    public Texture2D _alphaTestSample;

    private void Awake()
    {
        Debug.Log( "Awake");
    }


    /// <summary>
    /// Only the dynamic batch is emptied first; the other batches keep their meshes.
    /// </summary>
    public static void AddDynamicBatch(List<GameObject> gosToBatch)
    {
        ResetDynamicBatch();
        foreach (GameObject go in gosToBatch)
        {
            AddToBatch(go, false, true);
        }
        FlushBatchChanges();
    }


    /// <summary>
    /// Matches by texture name, not reference, so different textures with the same name fall into
    /// the same batch. Returns -1 cast to the enum when nothing matches, and callers test for &lt;
    /// 0.
    /// </summary>
    static BATCH_TYPES GetBatchTypeByMaterial(Material mat)
    {
        for( int b = 0 ; b < (int)BATCH_TYPES.BT_LAST; b++ )
        {
            if (_batchElements[b].commonTexture.name == mat.mainTexture.name)
            {
                return (BATCH_TYPES)b;
            }
        }
        
        return  (BATCH_TYPES)(-1);
    }

    static BatchElement GetBatchElementByMaterial(Material mat)
    {
        BATCH_TYPES t = (BATCH_TYPES)GetBatchTypeByMaterial(mat);
        if ((int)t >= 0)
        {
            return _batchElements[(int)t];
        }
        return null;
    }

    /// <summary>
    /// No presence check here, so adding the same object twice appends its meshes twice.
    /// </summary>
    public static void AddToBatch(GameObject go)
    {
        AddToBatch(go, false, true);
        FlushBatchChanges();
    }

    /// <summary>
    /// clean up combiner internal data
    /// </summary>
    public static void ResetDynamicBatch()
    {
         _batchElements[(int)BATCH_TYPES.BT_DYNAMIC].Reset();
    }

    // apply changes to all batches
    public static void FlushBatchChanges()
    {
        // Every batch that has a batch object is re-uploaded on each flush, including empty ones.
        foreach (BatchElement b in _batchElements)
        {
            if (b.batchGameObject != null)
            {
                MeshFilter mf = b.batchGameObject.GetComponent<MeshFilter>();
                // triIdx counts indices: 12 indices give triCount 4.
                b.triCount = b.triIdx / 3;
                // create final triangles array
                b.trianglesRuntime = new int[b.triIdx];
                // Copies only the used prefix, because trianglesStorage is reused across rebuilds.
                System.Array.Copy(b.trianglesStorage, b.trianglesRuntime, b.triIdx);

                // The array is MAX_VERTICES long. Slots past vertIdx stay at zero and no triangle
                // references them.
                mf.mesh.vertices = b.vertPositions;
                mf.mesh.uv = b.uvs;
                // colors exists only if some mesh in the batch had vertex colours.
                if (b.colors != null)
                {
                    mf.mesh.colors = b.colors;
                }
                mf.mesh.triangles = b.trianglesRuntime;
                mf.mesh.RecalculateBounds();
            }

        }
    }

    /// <summary>
    /// should remove from batch, without rebuild buffers
    ///   !!!!! need optimization!!!!!
    /// </summary>
    /// <param name="go"></param>
    public static void RemoveFromBatch(GameObject go)
    {
        if (!enableBatching)
        {
            return;
        }
        BatchElement b = null;
        // One flag per batch type, sized to match BT_LAST.
        bool[] needRebuld = { false, false, false, false};
        MeshFilter[] mfs = go.GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter mf in mfs)
        {

            if (mf.renderer.material == null || 
                mf.renderer.material.mainTexture == null)
            {
                continue;
            }
            b = GetBatchElementByMaterial(mf.renderer.material);

            // ---- use old bached element, out of batch
            if ( b == null)
            {
                // The texture belongs to no batch, so the mesh is only hidden.
                mf.renderer.enabled = false;
                continue;
            }
            int type = (int)GetBatchTypeByMaterial(mf.renderer.material);
            if (type < 0)
                Debug.LogError( "GetBatchType bad");

            // Only objects registered in objectList cause a rebuild. The mesh filter is dropped
            // from meshList either way.
            if (b.objectList.Contains(go))
            {
                needRebuld[type] = true;
                b.objectList.Remove(go);
            }
            b.meshList.Remove(mf);


        }
        // The removed vertices sit between other meshes' vertices, so the whole batch is rebuilt
        // from the remaining meshList. skipAddToList keeps the list being iterated unchanged.
        for (int i = 0; i < (int)BATCH_TYPES.BT_LAST; i++)
        {
            if (needRebuld[i])
            {
                _batchElements[i].ResetBatchParams();
                foreach (MeshFilter mf in _batchElements[i].meshList)
                {
                    AddMeshToBatch(i, mf, true);
                }
            }
        }
        FlushBatchChanges();

    }

    /// <summary>
    /// Bakes vertices into world space with the current transform, so later moves of the source
    /// object do not reach the batch. The source renderer is hidden so the mesh is not drawn twice.
    /// </summary>
    static void AddMeshToBatch(int type, MeshFilter mf, bool skipAddToList)
    {
        BatchElement b = _batchElements[type];

        for (int i = 0; i < mf.mesh.vertices.Length; i++)
        {
            // calc world space points
            b.vertPositions[b.vertIdx] = 
                mf.transform.localToWorldMatrix.MultiplyPoint3x4(mf.mesh.vertices[i]);

            b.uvs[b.vertIdx] = mf.mesh.uv[i];
            // Writes into b.colors, allocating it when the first mesh with colours arrives.
            if (mf.mesh.colors.Length > 0)
            {
                if (b.colors == null)
                {
                    b.colors = new Color[MAX_VERTICES];
                }
                b.colors[b.vertIdx] = mf.mesh.colors[i];
            }
            b.vertIdx++;
        }
        for (int j = 0; j < mf.mesh.triangles.Length; j += 3)
        {
            b.trianglesStorage[b.triIdx] = mf.mesh.triangles[j] + b.vertOffset;
            b.trianglesStorage[b.triIdx + 1] = mf.mesh.triangles[j + 1] + b.vertOffset;
            b.trianglesStorage[b.triIdx + 2] = mf.mesh.triangles[j + 2] + b.vertOffset;
            b.triIdx += 3;
        }
        b.vertOffset = b.vertIdx;
        // Hidden so the geometry is drawn only through the batch.
        mf.renderer.enabled = false;
        if (!skipAddToList)
        {
            b.meshList.Add(mf);
        }
    }
    /// <summary>
    /// Adds the game object and its nested objects to the internal combiner structures
    /// using ONLY non-runtime informationo
    /// </summary>
    /// <param name="go"></param>
    /// <param name="doPresenceCheck">Do check if object already in combine list</param>
    /// <param name="doListAdd">Add object's mesh filter to per-texture lists, which is better to add only for permanent</param>
    public static void AddToBatch(GameObject go, bool doPresenceCheck, bool doListAdd)
    {
        if (!enableBatching)
        {
            return;
        }

        BatchElement b = null;

        MeshFilter[] mfs = go.GetComponentsInChildren<MeshFilter>();

        // need rebuild batch??
        bool[] needToAdd = { false, false, false, false};
        foreach (MeshFilter mf in mfs)
        {

            if (mf.renderer.material == null || 
                mf.renderer.material.mainTexture == null)
            {
                continue;
            }
            int type = (int)GetBatchTypeByMaterial(mf.renderer.material);
            if (type < 0)
            {
                mf.renderer.enabled = false;
                continue;
            }
            needToAdd[type] = true;
            b = _batchElements[type];

            // The first material seen for a texture becomes the batch material.
            if ( b.commonMaterial == null )
                b.commonMaterial = mf.renderer.material;

            // ---- allocate new batch structure ---------
            if (b.batchGameObject == null)
            {
                b.batchGameObject = new GameObject();
                b.batchGameObject.AddComponent<MeshFilter>();
                Renderer r = b.batchGameObject.AddComponent<MeshRenderer>();
                r.sharedMaterial = b.commonMaterial;

                // ------- Create storage ----
                b.vertPositions = new Vector3[MAX_VERTICES];
                b.uvs = new Vector2[MAX_VERTICES];
                // The colour buffer is allocated here if the first mesh has colours.
                if (mf.mesh.colors.Length > 0)
                {
                    b.colors = new Color[MAX_VERTICES];
                }
            }

            // ++++++ gameObject already in ++++++
            if (doPresenceCheck && b.objectList.Contains(go))
            {
                continue;
            }

            AddMeshToBatch(type, mf, false);

        }
        // Registers the object once per batch type it fed. RemoveFromBatch relies on this list to
        // decide which batches to rebuild.
        if (doListAdd)
        {
            for (int i = 0; i < (int)BATCH_TYPES.BT_LAST; i++)
            {
                if (needToAdd[i])
                {
                    _batchElements[i].objectList.Add(go);
                }
            }

        }
    }




    // should combine all geometry to single array
    // ALL OTHER INFORMATION SHOULD BE REMOVED!!!
    public static void DoCombine()
    {
        // Every particle system object in the scene is destroyed before combining.
        ParticleSystem[] partitcles = FindObjectsOfType(typeof(ParticleSystem)) as ParticleSystem[];
        foreach (ParticleSystem particle in partitcles)
        {
            DestroyImmediate(particle.gameObject);
        }



        // Only MeshRenderers are combined; other renderer types are ignored.
        Renderer[] renderers = FindObjectsOfType(typeof(MeshRenderer)) as Renderer[];
        
        Debug.Log( renderers.Length );

        // ------------------ roll through all found renderer classes ------
        // find all shared materials by diffuse texture
        Dictionary<Texture,Material> sharedMaterials = new Dictionary<Texture, Material>();

        Dictionary<Texture, List<GameObject>> objectsBytexture = new Dictionary<Texture, List<GameObject>>();

        List<GameObject> alreadyAddedObjectslist = new List<GameObject>();



        // --------------------- create shared material dictionary ---------
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer rend = renderers[i];
            Material mat = null;
            // Renderers are grouped by main texture. The first material seen for a texture is
            // shared with later renderers through sharedMaterial.
            if (rend.material == null || rend.material.mainTexture == null)
            {
                Debug.Log("null material : " + rend.name);
                continue;
            }
                
            // found
            if (sharedMaterials.TryGetValue(rend.material.mainTexture, out mat))
            {
                rend.sharedMaterial = mat;
            }
            // insert
            else
            {
                mat = rend.material;
                sharedMaterials[mat.mainTexture] = mat;
                objectsBytexture[mat.mainTexture] = (new List<GameObject>());
            }
            // do not add duplicates!!!

            if (!objectsBytexture[mat.mainTexture].Contains(renderers[i].gameObject)
                && !alreadyAddedObjectslist.Contains(renderers[i].gameObject))
            {
                // An object joins only the first texture group it is met in, so a second renderer
                // on it is not merged again.
                objectsBytexture[mat.mainTexture].Add(renderers[i].gameObject);
                alreadyAddedObjectslist.Add(renderers[i].gameObject);
            }
            else
            {
                Debug.Log("DUBB!");
            }
        }


        
        Debug.Log("Shared materials dict size: " + sharedMaterials.Count);

        // used mesh list
        List<MeshFilter>  used_meshes = new List<MeshFilter>();

        // Groups with a single object are left as they are.
        foreach (KeyValuePair<Texture, List<GameObject>> pair in objectsBytexture)
        {
            // more then one mesh?
            if (pair.Value.Count > 1)
            {
                // ---- has more then one object to join --------------------
                GameObject[] objectsArray = new GameObject[pair.Value.Count];

                pair.Value.CopyTo(objectsArray);

                // ---------------- vert and tri count calculation ----
                // -----------------------------------------------------
                // ---- for every pair <tex, list<gameobject>> need to CombineMeshes ---

                // find all meshFilters in objectsArray list
                List<MeshFilter> aln = new List<MeshFilter>();
                int numVertices = 0;
                int numTriangles = 0;

                // current vertex/triangle count
                for (int i = 0; i < objectsArray.Length; i++)
                {
                    // Looks at filters on the object itself, not its children.
                    MeshFilter[] mfs = objectsArray[i].GetComponents<MeshFilter>();

                    foreach (MeshFilter mf in mfs)
                    {
                        if (mf.mesh == null)
                            Debug.Log("sharedmesh null");
                        // used_meshes keeps one filter from being merged into two batches.
                        if (!aln.Contains(mf) && !used_meshes.Contains(mf) && mf.mesh != null)
                        {
                            aln.Add(mf);
                            numVertices += mf.mesh.vertexCount;                            
                            // triangles.Length is the index count, which is the size the index
                            // buffer needs.
                            numTriangles += mf.mesh.triangles.Length;

                            used_meshes.Add(mf);
                        }
                    }
                }

                // A 16-bit index reaches 65536 vertices at most: a group with more is left as it is,
                // as a single object is.
                if (numVertices > 65536)
                {
                    continue;
                }

                // GameObject that joined meshes attached to - batch
                GameObject newGo = new GameObject();
                newGo.name = pair.Key.name;
                MeshFilter meshFilter = (MeshFilter)newGo.AddComponent(typeof(MeshFilter));
                MeshRenderer renderer = (MeshRenderer)newGo.AddComponent(typeof(MeshRenderer));

                // -------------- prealloc buffers for triangles and vertices -----------
                Vector3[] vertices = new Vector3[numVertices];
                // Buffers are sized exactly to the summed counts, so no tail is left unused.
                int[]     trianges = new int[numTriangles];
                Vector2[] uvs        = new Vector2[numVertices];
                // Always allocated, but assigned only if some mesh had colours. Meshes without
                // colours leave their slots at default.
                Color[] colors = new Color[numVertices];

                bool shouldAddColor = false;
                // ------------------------ add meshdata to arrays --------------
                // current vertex index in the vertices array
                int currVertIdx = 0;
                // current vertex offset
                int currVertOffset = 0;
                // current triangle index in the trianges array
                int currTriIdx = 0;
                // mesh index counter
                int meshCounter = 0;

                foreach (MeshFilter mf in aln)
                {
                    // vertices
                    for (int i = 0; i < mf.mesh.vertices.Length ; i ++ )
                    {
                        // recalc model and world transforms
                        vertices[currVertIdx] = 
                            mf.transform.localToWorldMatrix.MultiplyPoint3x4(mf.mesh.vertices[i]);

                        uvs[currVertIdx] = mf.mesh.uv[i];

                        // is colors array is empty?
                        if (mf.mesh.colors.Length > 0)
                        {
                            colors[currVertIdx] = mf.mesh.colors[i];
                            shouldAddColor = true;
                        }
                        currVertIdx++;
                    }

                    // triangles
                    for (int j = 0; j < mf.mesh.triangles.Length; j += 3)
                    {
                        trianges[currTriIdx]     = mf.mesh.triangles[j] + currVertOffset;
                        trianges[currTriIdx + 1] = mf.mesh.triangles[j + 1] + currVertOffset;
                        trianges[currTriIdx + 2] = mf.mesh.triangles[j + 2] + currVertOffset;
                        // shift to current triangle offset
                        currTriIdx += 3;
                    }
                    currVertOffset = currVertIdx;
                    meshCounter++;
                    mf.renderer.enabled = false;
                }

                // Vertices are set before triangles so every index is valid when the triangles are
                // assigned.
                meshFilter.mesh.vertices  = vertices;
                meshFilter.mesh.triangles = trianges;
                meshFilter.mesh.uv = uvs;
                if (shouldAddColor)
                {
                    meshFilter.mesh.colors = colors;
                }
                // useles debug output
                Debug.Log("numVertices : " + numVertices);
                Debug.Log("numTriangles : " + numTriangles);
                // set material to batch
                renderer.material = sharedMaterials[pair.Key];

            }

        }
    }

    void Start()
    {
    }

    void Update()
    {
    }


}
