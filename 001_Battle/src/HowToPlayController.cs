/*
 * Runs a paged help modal. ShowModal opens it on the first page, and Next and Prev move one page
 * at a time, hiding the old page and refreshing the counter text and the arrow buttons. The
 * OrClose variants close the modal instead when they are already on the last or first page.
 */
using TMPro;
using UnityEngine;

public class HowToPlayController : MonoBehaviour
{
    public GameObject howToPlayContainer;
    public GameObject[] pages;
    public TMP_Text pageText;
    public GameObject prevButton;
    public GameObject nextButton;
    /// <summary>
    /// Zero-based index into pages.
    /// </summary>
    private int _activePage = 0;

    public void ShowModal()
    {
        howToPlayContainer.SetActive(true);
        foreach (var page in pages)
        {
            page.SetActive(false);
        }

        // The pages array must have at least one entry, or this indexing throws.
        pages[0].SetActive(true);
        _activePage = 0;
        prevButton.SetActive(false);
        UpdatePageText();
        UpdateButtons();
    }

    public void NextButtonClicked()
    {
        if (_activePage < pages.Length-1)
        {
            pages[_activePage].SetActive(false);
            _activePage++;
            pages[_activePage].SetActive(true);
            UpdatePageText();
            UpdateButtons();
        }
    }

    public void NextButtonOrClose()
    {
        if (_activePage >= pages.Length-1)
        {
            CloseModal();
        }
        else
        {
            NextButtonClicked();
        }
    }

    public void PrevButtonClicked()
    {
        if (_activePage > 0)
        {
            pages[_activePage].SetActive(false);
            _activePage--;
            pages[_activePage].SetActive(true);
            UpdatePageText();
            UpdateButtons();
        }
    }

    public void PrevButtonOrClose()
    {
        if (_activePage <= 0)
        {
            CloseModal();
        }
        else
        {
            PrevButtonClicked();
        }
    }

    void UpdatePageText()
    {
        // Shows a one-based position, e.g. the second of five pages reads "2/5".
        pageText.text = (_activePage + 1) + "/" + pages.Length;
    }

    void UpdateButtons()
    {
        // Next is hidden on the last page and Prev on the first, so a single-page modal hides
        // both.
        if(_activePage >= pages.Length - 1)
        {
            nextButton.SetActive(false);
        }
        else
        {
            nextButton.SetActive(true);
        }
        if(_activePage == 0)
        {
            prevButton.SetActive(false);
        }
        else
        {
            prevButton.SetActive(true);
        }
    }

    public void CloseModal()
    {
        howToPlayContainer.SetActive(false);
    }
}
