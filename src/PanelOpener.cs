/*
 * Opens, closes or flips the panel held in Panel by setting the bool parameter "open" on the
 * panel's Animator, leaving the animation controller to decide how each state looks. A missing
 * panel or Animator makes each call do nothing.
 */
using UnityEngine;

public class PanelOpener : MonoBehaviour
{
    public GameObject Panel;

    public void TogglePanel()
    {
        if (Panel != null)
        {
            Animator anim = Panel.GetComponent<Animator>();

            if (anim != null)
            {
                // Toggle reads the parameter's current value, not whether the open or close
                // animation has finished.
                bool isOpen = anim.GetBool("open");

                anim.SetBool("open", !isOpen);
            }
        }
    }

    public void OpenPanel()
    {
        if (Panel != null)
        {
            Animator anim = Panel.GetComponent<Animator>();

            if (anim != null)
            {
                anim.SetBool("open", true);
            }
        }
    }

    public void ClosePanel()
    {
        if (Panel != null)
        {
            Animator anim = Panel.GetComponent<Animator>();

            if (anim != null)
            {
                anim.SetBool("open", false);
            }
        }
    }
}
