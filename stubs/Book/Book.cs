// Stands in for the page-curl book asset (Book): the pages and the current spread.
using UnityEngine;

public class Book : MonoBehaviour
{
    public Sprite background;
    public Sprite[] bookPages;
    /// <summary>The right-hand page of the open spread; even, 0..bookPages.Length.</summary>
    public int currentPage = 0;
}
