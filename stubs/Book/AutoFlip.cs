// Stands in for the page-curl book asset (AutoFlip): turns a spread of two pages at once,
// without the curl animation, never past the first or the last page.
using UnityEngine;

public class AutoFlip : MonoBehaviour
{
    public Book ControledBook;

    public void FlipRightPage()
    {
        if (ControledBook.currentPage + 2 <= ControledBook.bookPages.Length)
            ControledBook.currentPage += 2;
    }

    public void FlipLeftPage()
    {
        if (ControledBook.currentPage >= 2)
            ControledBook.currentPage -= 2;
    }
}
