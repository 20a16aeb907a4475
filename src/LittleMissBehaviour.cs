/*
 * Caches component lookups so repeated property access on a script avoids calling GetComponent
 * each time. Each property tests its private field with Unity's overloaded boolean check, which
 * treats a destroyed object the same as null, and only then fetches the component from this
 * GameObject. When the component is missing, the field stays null and the lookup runs again on
 * every access. Scripts derive from this class instead of MonoBehaviour to get these properties.
 */
using UnityEngine;

public class LittleMissBehaviour : MonoBehaviour
{
    private GameObject _gameObject;
    /// <summary>
    /// new hides the member inherited from Component, so callers holding a LittleMissBehaviour
    /// reference get the cached value; through a base-class reference the inherited member is used
    /// instead.
    /// </summary>
    public new GameObject gameObject
    {
        get
        {
            if(!_gameObject) { _gameObject = base.gameObject; }
            return _gameObject;
        }
    }
    private Transform _transform;  
    public new Transform transform
    {
        get
        {
            if(!_transform) { _transform = base.transform; }
            return _transform;
        }
    }
    private Renderer      _renderer;
    public new Renderer renderer
    {
        get    
        {
            if(!_renderer) { _renderer = GetComponent<Renderer>(); }
            return _renderer;
        }
    }

    private SpriteRenderer      _spriteRenderer;
    public SpriteRenderer spriteRenderer
    {
        get    
        {
            // The as cast leaves the field null when the Renderer on this object is not a
            // SpriteRenderer, so each later access repeats the lookup.
            if(!_spriteRenderer) { _spriteRenderer = GetComponent<Renderer>() as SpriteRenderer; }
            return _spriteRenderer;
        }
    }

    private MeshFilter    _meshFilter;
    public MeshFilter meshFilter
    {
        get    
        {
            if(!_meshFilter) { _meshFilter = GetComponent<MeshFilter>(); }
            return _meshFilter;
        }
    }

    private Collider _collider;
    public new Collider collider
    {
        get
        {
            if(!_collider) { _collider = GetComponent<Collider>(); }
            return _collider;
        }
    }
    private Collider2D _collider2D;
    public new Collider2D collider2D
    {
        get
        {
            if(!_collider2D) {_collider2D = GetComponent<Collider2D>();}
            return _collider2D;
        }
    }

    private GUITexture _guiTexture;
    public new GUITexture guiTexture
    {
        get
        {
            if(!_guiTexture) { _guiTexture = GetComponent<GUITexture>(); }
            return _guiTexture;
        }
    }
    private GUIText _guiText;
    public new GUIText guiText
    {
        get
        {
            if(!_guiText) {_guiText = GetComponent<GUIText>();}
            return _guiText;
        }
    }

    private ParticleSystem _particleSystem;
    public new ParticleSystem particleSystem
    {
        get    
        {
            if(!_particleSystem) { _particleSystem = GetComponent<ParticleSystem>(); }
            return _particleSystem;
        }
    }
            
    private AudioSource   _audio;
    public new AudioSource audio
    {
        get
        {
            if(!_audio) { _audio = GetComponent<AudioSource>(); }
            return _audio;
        }
    }
    private Camera        _camera;
    public new Camera camera
    {
        get
        {
            if(!_camera) { _camera = GetComponent<Camera>(); }
            return _camera;
        }
    }

    private UnityEngine.UI.Text _text;    
    public UnityEngine.UI.Text text
    {
        get    
        {
            if(!_text) { _text = GetComponent<UnityEngine.UI.Text>(); }
            return _text;
        }
    }
}
