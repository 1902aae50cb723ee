/*
 * Banner that announces a scored hand with its points, and shows a greeting or a red warning about
 * selecting cards.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandMatchedPopUp : MonoBehaviour
{
    public Text label;
    private Animator animator;

    private Color defaultColor;

    public void DisplayMatch(Hands h, int points)
    {
        // Clears any Show trigger not yet consumed before setting it again. The animator and
        // default colour are cached in Start, and the colour is restored after a warning.
        animator.ResetTrigger("Show");
        animator.SetTrigger("Show");
        label.text = HandEvaluator.HandName(h) + " +" + points;
        GetComponent<Image>().color = defaultColor;
    }

    public void ShowGreeting()
    {
        label.text = "Select 5 cards on the board";
    }

    public void ShowWarning()
    {
        GetComponent<Image>().color = Color.red;
        label.text = "Select 5 cards to make a hand";
    }

    void Start()
    {
        animator = GetComponent<Animator>();
        defaultColor = GetComponent<Image>().color;
    }

    void Update()
    {

    }
}
