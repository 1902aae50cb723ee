/*
 * One avatar choice in the grid: it shows its sprite, hides its lock icon and becomes clickable
 * once unlocked, and on selection reports to its AvatarGrid and draws an outline.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarBtn : MonoBehaviour
{
    public GameObject lockIcon;
    public Button myButton;
    public RectTransform btnRect;
    public Image outline;

    AvatarGrid avatarGrid;
    public int index;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Nothing here locks a button, so a locked avatar keeps the prefab's lock icon and
    /// interactable state.
    /// </summary>
    public void setAvatar(AvatarGrid av, Sprite newSprite, bool unlocked, int i)
    {
        avatarGrid = av;
        index = i;
        myButton.image.sprite = newSprite;
        if (unlocked)
        {
            unlockAvatar();
        }

    }

    public void unlockAvatar()
    {
        lockIcon.SetActive(false);
        myButton.interactable = true;
    }

    public void selectAvatar()
    {
        selectAvatar(true);
    }

    /// <summary>
    /// save is false when the grid restores the stored choice, so nothing is stored or posted. The
    /// ±1 offsets pull the button one unit inside its outline, and deselect sets them back to zero.
    /// </summary>
    public void selectAvatar(bool save)
    {
        if (save)
        {
            avatarGrid.avatarSelected(this);
        }
        outline.enabled = true;
        myButton.GetComponent<RectTransform>().offsetMax = -Vector2.one;
        myButton.GetComponent<RectTransform>().offsetMin = Vector2.one;
    }

    public void deselect()
    {
        outline.enabled = false;
        myButton.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
        myButton.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
    }
}
