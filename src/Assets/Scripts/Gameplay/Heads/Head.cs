/*
 * Drives a face built from several mesh parts, where part 0 is the main face and the later parts
 * take a mirrored copy of its texture coords for the mouth. Each setup method resets the old
 * coords and builds new TextureCoords for part 0 from a webcam feed, a loaded texture, or a user's
 * stored texture and coordinates. Assigning tc then gives every part its own material copy
 * carrying that texture. EnableMouth copies the main coords into cached per-part coords, so tc
 * must be set before the mouth is enabled, and Awake must have run before any of this. OnDisable
 * releases the runtime meshes and material copies.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Head : MonoBehaviour
{
    public List<GameObject> m_FaceParts;
    public GameObject m_Outline;
    public GameObject m_Mouth;
    public GameObject m_MiddleEyesMarker, m_CenterMouthMarker;

    public Material uiMaterial;
    public float m_MinFaceScale = 0.5f, m_MaxFaceScale = 4.0f;

    /// <summary>
    /// Cache of the coords that EnableMouth builds, keyed by face part index from 1 upward, so that
    /// repeated enables Reset and reuse them instead of wrapping the mesh again.
    /// </summary>
    Dictionary<int, TextureCoords> m_TextureCoords = new Dictionary<int, TextureCoords>();

    void OnDisable()
    {
        // The cleanup runs only while the GameObject is still active in the hierarchy, so
        // deactivating the object itself skips it.
        if(gameObject.activeInHierarchy)
        {
             //Since Heads have the option to use a runtime created mesh, we need to kill those ourself to prevent mem leaks.
            foreach(System.Object pMeshFilter in m_MeshList)
             {
                 (pMeshFilter as MeshFilter).mesh = null;
             }
            
            for (int i = 0; i < m_FaceParts.Count; ++i)
            {
                // Destroys the per-part material copies made by the tc setter and by the setup
                // methods.
                UnityEngine.Object.Destroy(m_MRList[i].material);                
            }
        }
    }

    private TextureCoords m_tc;
    /// <summary>
    /// Setting tc stores the coords, gives every face part a new Material copy holding the texture
    /// when one is set, and then maps the coords with Map(false).
    /// </summary>
    public TextureCoords tc
    {
        get
        {
            return m_tc;
        }
        set
        {
            m_tc = value;
            if (m_tc.texture2D != null)
            {
                for (int i = 0; i < m_FaceParts.Count; ++i)
                {
                    // Each assignment creates a fresh instance per part, and OnDisable is what
                    // destroys these instances later.
                    m_MRList[i].material = new Material(m_MRList[i].material);
                    m_MRList[i].material.mainTexture = m_tc.texture2D;
                }
            }
            // Runs even when there is no texture, so the mesh is remapped on every assignment.
            m_tc.Map(false);
        }
    }

    MeshRenderer[] m_MRList;
    MeshFilter[] m_MeshList;

    /// <summary>
    /// Fills the renderer and filter arrays so they line up with m_FaceParts; every other method
    /// indexes them by the same part index, so this has to run first.
    /// </summary>
    void Awake()
    {
        int nNumFaceParts = m_FaceParts.Count;
        m_MRList = new MeshRenderer[nNumFaceParts];
        m_MeshList = new MeshFilter[nNumFaceParts];

        for (int i = 0; i < nNumFaceParts; ++i)
        {
            GameObject pFacePart = m_FaceParts[i];
            m_MRList[i] = pFacePart.GetComponent<MeshRenderer>();
            m_MeshList[i] = pFacePart.GetComponent<MeshFilter>();
        }
    }

    public Texture2D getHeadTexture()
    {
        return tc.texture2D;
    }

    public void ResetMaterials()
    {
        for (int i = 0; i < m_FaceParts.Count; ++i)
        {
            m_MRList[i].material = uiMaterial;
        }
    }

    public void SetupFromWebCam()
    {
        if (m_tc != null)
        {
            // The previous coords are reset before they are replaced.
            m_tc.Reset();
        }

        // Part 0 gets its own copy of uiMaterial that shows the live webcam texture.
        m_MRList[0].material = new Material(uiMaterial);
        m_MRList[0].material.mainTexture = ZWebCam.Texture;

        // The setter maps the mesh before size, orientation and mirror are known; the Map(false)
        // at the end of the method remaps it with those values.
        tc = new TextureCoords(m_MeshList[0].mesh, m_FaceParts[0].transform);
        tc.SetTextureSize(ZWebCam.Width, ZWebCam.Height);

        const float fDeg2Rad = Mathf.Deg2Rad;
        int angle = ZWebCam.RotationAngle;
        bool mirror = ZWebCam.IsFrontFacing;

        // HACK: The camera sometimes returns 0 as the rotation angle when it is flipped,
        // unfortunately this indicator is not reliable enough
        if (ZWebCam.IsFlipped)
        {
            // Force the rotation when the mirrored
            if (angle == 0)
            {
                angle = 180;
            }

            // Invert the mirroring when flipped
            mirror = !mirror;
        }

        // Orientation is stored in radians, so an angle of 90 becomes about 1.571.
        tc.orientation = fDeg2Rad * angle;
        tc.mirror = mirror;

        // Puts the mesh owned by the new coords onto part 0.
        m_FaceParts[0].GetComponent<MeshFilter>().mesh = tc.mesh;
        tc.Map(false);
    }

    /// <summary>
    /// Builds the coords for part 0 from an already loaded texture. fRotation goes straight into
    /// orientation, which the webcam path fills in radians.
    /// </summary>
    public void setup(Texture2D loadedTexture, bool bMirror, float fRotation)
    {
        if (m_tc != null)
        {
            m_tc.Reset();
        }

        EnableMouth(false);

        m_MRList[0].material = new Material(uiMaterial);

        MeshFilter meshFilter = m_MeshList[0];
        TextureCoords newTc = new TextureCoords(meshFilter.mesh, m_FaceParts[0].transform);
        // The texture is set before tc is assigned, so the setter copies it onto every face part's
        // material.
        newTc.texture2D = loadedTexture;
        newTc.SetTextureSize(loadedTexture.width, loadedTexture.height);
        newTc.mirror = bMirror;
        newTc.orientation = fRotation;
        meshFilter.mesh = newTc.mesh;
        // Clamp stops the texture from repeating past the UV edges.
        loadedTexture.wrapMode = TextureWrapMode.Clamp;

        tc = newTc;
    }

    /// <summary>
    /// Builds part 0 from data stored on the user. Locally saved coordinates are used first,
    /// otherwise the key kept both locally and on the server, together with the user's head
    /// texture.
    /// </summary>
    public void setup(zUser user)
    {
        if (m_tc != null)
        {
            m_tc.Reset();
        }

        EnableMouth(false);

        Dictionary<string, System.Object> dict = user.getDictionary("LocalHeadTextureCoordindates", UserDataStore.Local);

        //use cloud if local doesn't exist for them
        if (dict == null)
        {
            dict = user.getDictionary("HeadTextureCoordinates", UserDataStore.LocalAndServer);
        }

        Texture2D tex = user.getTexture2D("HeadTexture");

        MeshFilter meshFilter = m_MeshList[0];
        // Without a mesh filter on part 0, nothing changes, not even the material.
        if (meshFilter != null)
        {
            m_MRList[0].material = new Material(uiMaterial);

            // In this case the previous coords stay reset and unassigned, while part 0 already has
            // a fresh material.
            if (meshFilter.mesh == null)
            {
                // client web faceplates use custom mesh generation, skip these icons
                return;
            }

            TextureCoords newTc = new TextureCoords(meshFilter.mesh, m_FaceParts[0].transform);
            meshFilter.mesh = newTc.mesh;

            // With no texture the coords keep their default size, and the setter makes no material
            // copies.
            if (tex != null)
            {
                tex.wrapMode = TextureWrapMode.Clamp;
                newTc.texture2D = tex;
                newTc.SetTextureSize(tex.width, tex.height);
            }

            // Saved coordinates override the defaults only when one of the two dictionaries was
            // found.
            if (dict != null)
            {
                newTc.fromDictionary(dict);
            }

            tc = newTc;
        }
    }

    public void printVerts()
    {
        Mesh mesh = m_MeshList[0].mesh;

        for (int i = 0; i < mesh.uv.Length; i++)
        {
        }
    }

    public void EnableOutline(bool bEnable)
    {
        UIGlobal.setActiveSafe(m_Outline, bEnable);
    }

    /// <summary>
    /// Shows or hides the mouth object. Enabling it also syncs every face part after index 0 to the
    /// main coords with the mirror flag inverted, so m_tc must already be set.
    /// </summary>
    public void EnableMouth(bool bEnable, bool bHackAdjustforBooth = false)
    {
        UIGlobal.setActiveSafe(m_Mouth, bEnable);

        if (bEnable)
        {
            for (int i = 1; i < m_MeshList.Length; i++)
            {
                TextureCoords mouthTextureCoords = null;

                if (m_TextureCoords.ContainsKey(i))
                {
                    mouthTextureCoords = m_TextureCoords[i];
                    mouthTextureCoords.Reset();
                }
                else
                {
                    mouthTextureCoords = new TextureCoords(m_MeshList[i].mesh, m_FaceParts[i].transform);
                    m_MeshList[i].mesh = mouthTextureCoords.mesh;
                    m_TextureCoords.Add(i, mouthTextureCoords);
                }

                mouthTextureCoords.Copy(m_tc);
                mouthTextureCoords.mirror = !m_tc.mirror;
                mouthTextureCoords.Match(m_tc);
            }

            if (bHackAdjustforBooth)
            {
                Vector3 mouthLocalPos = m_Mouth.transform.localPosition;
                // Keeps the mouth's x and y but moves it to a fixed local depth of 40.
                m_Mouth.transform.localPosition = new Vector3(mouthLocalPos.x, mouthLocalPos.y, 40.0f);
            }
        }
    }
}
