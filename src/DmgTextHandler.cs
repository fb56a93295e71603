/*
 * Shows floating combat text from three object pools, built on first use: normal hits, critical
 * hits and status messages. Each pool instantiates its prefab under its own container and gives
 * the new object a reference back to that pool. Objects are activated on Get and deactivated on
 * Release. DropText and DropStatusText take an object, place it, set its text and start its
 * animation, after which the object releases itself.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;

public class DmgTextHandler : MonoBehaviour
{
    public static DmgTextHandler instance;

    private IObjectPool<DmgTextDrop> n_pool;
    private IObjectPool<DmgTextPunch> c_pool;
    private IObjectPool<StatusText> e_pool;

    [SerializeField] private GameObject textDropPrefab;
    [SerializeField] private GameObject textCritDropPrefab;
    [SerializeField] private GameObject textStatusTextPrefab;
    [SerializeField] private Transform normalContainer;
    [SerializeField] private Transform critContainer;
    [SerializeField] private Transform statusTextContainer;

    private void Awake()
    {
        // Overwritten by each instance that wakes, so the last one to wake wins.
        instance = this;
    }

    public IObjectPool<DmgTextDrop> NormalDamagePool
    {
        get
        {
            // Built on first access. Collection checking is on, 50 is the default capacity and 100
            // is the most idle objects kept; releases beyond 100 go to the destroy callback.
            return n_pool ??= new ObjectPool<DmgTextDrop>(CreateNormalPooledItem, OnTakeFromNormalPool,
                OnReturnedToNormalPool, OnDestroyNormalPoolObject, true, 50, 100);
        }
    }

    private void OnDestroyNormalPoolObject(DmgTextDrop obj)
    {
        Destroy(obj.gameObject);
    }

    private void OnReturnedToNormalPool(DmgTextDrop obj)
    {
        obj.gameObject.SetActive(false);
    }

    private void OnTakeFromNormalPool(DmgTextDrop obj)
    {
        obj.gameObject.SetActive(true);
    }

    private DmgTextDrop CreateNormalPooledItem()
    {
        var tmp = Instantiate(textDropPrefab, Vector3.zero, Quaternion.identity, normalContainer).GetComponent<DmgTextDrop>();
        // The pool field is already assigned when this runs, because items are created only inside
        // Get, after ??= has stored the pool.
        tmp.Pool = NormalDamagePool;
        return tmp;
    }
    public IObjectPool<DmgTextPunch> CritDamagePool
    {
        get
        {
            return c_pool ??= new ObjectPool<DmgTextPunch>(CreateCritPooledItem, OnTakeFromCritPool,
                OnReturnedToCritPool, OnDestroyCritPoolObject, true, 50, 100);
        }
    }
    private void OnDestroyCritPoolObject(DmgTextPunch obj)
    {
        Destroy(obj.gameObject);
    }

    private void OnReturnedToCritPool(DmgTextPunch obj)
    {
        obj.gameObject.SetActive(false);
    }

    private void OnTakeFromCritPool(DmgTextPunch obj)
    {
        obj.gameObject.SetActive(true);
    }

    private DmgTextPunch CreateCritPooledItem()
    {
        var tmp = Instantiate(textCritDropPrefab, Vector3.zero, Quaternion.identity, critContainer).GetComponent<DmgTextPunch>();
        tmp.Pool = CritDamagePool;
        return tmp;
    }
    public IObjectPool<StatusText> StatusTextPool
    {
        get
        {
            return e_pool ??= new ObjectPool<StatusText>(CreateStatusTextPooledItem, OnTakeFromStatusTextPool,
                OnReturnedToStatusTextPool, OnDestroyStatusTextPoolObject, true, 50, 100);
        }
    }
    private void OnDestroyStatusTextPoolObject(StatusText obj)
    {
        Destroy(obj.gameObject);
    }

    private void OnReturnedToStatusTextPool(StatusText obj)
    {
        obj.gameObject.SetActive(false);
    }

    private void OnTakeFromStatusTextPool(StatusText obj)
    {
        obj.gameObject.SetActive(true);
    }

    private StatusText CreateStatusTextPooledItem()
    {
        var tmp = Instantiate(textStatusTextPrefab, Vector3.zero, Quaternion.identity, statusTextContainer).GetComponent<StatusText>();
        tmp.Pool = StatusTextPool;
        return tmp;
    }
    
    /// <summary>
    /// Critical hits come from the DmgTextPunch pool and others from the DmgTextDrop pool. Each
    /// gets its position, then its text, then Init; DmgTextDrop.Init jumps from the current
    /// position, so the position must be set first.
    /// </summary>
    public void DropText(string text, Vector3 position, bool isCriticalHit = false)
    {
        if (isCriticalHit)
        {
            var dmg = CritDamagePool.Get();
            dmg.transform.position = position;
            dmg.SetText(text);
            dmg.Init();
        }
        else
        {
            var dmg = NormalDamagePool.Get();
            dmg.transform.position = position;
            dmg.SetText(text);
            dmg.Init();
        }

    }

    /// <summary>
    /// Same sequence as DropText, with the arguments in the opposite order.
    /// </summary>
    public void DropStatusText(Vector3 position, string text)
    {
        var dmg = StatusTextPool.Get();
        dmg.transform.position = position;
        dmg.SetText(text);
        dmg.Init();
    }
}
