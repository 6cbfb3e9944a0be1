/*
 * Holdable book whose page flips are kept in step across the network. Picking it up records the
 * holder and marks it as opening, and once this client gains authority it opens the book and binds
 * the holder's left and right cycle input to page flips. Each local flip or image refresh is sent
 * to the server as a command and replayed by RPC on the other clients. The RPC handlers skip the
 * authority-holding client, which has already applied the change. Dropping the book unbinds the
 * input and closes it.
 */
using Mirror;
using UnityEngine;

public class TutorialBook : CraftingItem
{
    public NetworkAnimator animator;
    public AutoFlip autoFlip;
    PlayerControl pc;

    public SpriteRenderer leftPicture;
    public SpriteRenderer rightPicture;
    public Canvas bookCanvas;
    public AK.Wwise.Event PageTurnEventSFX;
    bool OpeningBook;
    public override void Start()
    {
        InteractableOutline.Interactable.InitializeHighlight(gameObject);
        OnHold += PrepareToOpenBook;
        OnDropped += CloseBook;
        base.Start();
    }
    /// <summary>
    /// Only arms the opening; the book actually opens in OnStartAuthority once this client controls
    /// the object.
    /// </summary>
    public void PrepareToOpenBook(PlayerControl pc) {
        this.pc = pc;
        UpdatePageImages();
        OpeningBook = true;
    }
    public override void OnStartAuthority()
    {
        // Opens only when a hold came first, and the flag is cleared so a later authority change
        // does not reopen the book.
        if (OpeningBook) {
            CmdUpdatePageImages();
            OpenBook(pc);
            OpeningBook = false;
        }
        base.OnStartAuthority();
    }
    public void OpenBook(PlayerControl pc) {
        // These handlers stay attached to this PlayerControl until CloseBook removes them.
        pc.OnLeftCycle += FlipPageLeft;
        pc.OnRightCycle += FlipPageRight;
        animator.SetTrigger("Open");
        PageTurnEventSFX?.Post(gameObject);
    }
    public void CloseBook(PlayerControl pc) {
        // Refreshes the images locally and then on other clients, so everyone shows the page the
        // book closed on.
        UpdatePageImages();
        CmdUpdatePageImages();
        pc.OnLeftCycle -= FlipPageLeft;
        pc.OnRightCycle -= FlipPageRight;
        animator.SetTrigger("Close");
        PageTurnEventSFX?.Post(gameObject);
    }

    public void UpdatePageImages() {
        int page = autoFlip.ControledBook.currentPage;
        Sprite[] pages = autoFlip.ControledBook.bookPages;
        // Page 0 shows the background on the left, and the last index shows it on the right: with
        // 4 pages and currentPage 4, the left is pages[3] and the right is the background.
        leftPicture.sprite = page != 0 ? pages[page - 1] : autoFlip.ControledBook.background;
        rightPicture.sprite = page != pages.Length ? pages[page] : autoFlip.ControledBook.background;
    }
    [Command]
    public void CmdUpdatePageImages() {
        RpcUpdatePageImages();
    }
    [ClientRpc]
    public void RpcUpdatePageImages()
    {
        // The authority-holding client skips this because it already refreshed before sending the
        // command.
        if (!hasAuthority)
            UpdatePageImages();
    }

    public void SetCanvas(int enabled)
    {
        // An argument of 1 shows the canvas and hides both page sprites, and any other value does
        // the reverse.
        bookCanvas.enabled = enabled == 1;
        SetImages(enabled == 1 ? 0 : 1);
    }

    public void SetImages(int enabled)
    {
        leftPicture.enabled = (enabled == 1);
        rightPicture.enabled = (enabled == 1);
    }
    /// <summary>
    /// Flips locally first, then asks the server to relay the flip to the other clients.
    /// </summary>
    public void FlipPageRight() {
        if (autoFlip.isActiveAndEnabled) {
            autoFlip.FlipRightPage();
            CmdFlipPage(true);
            PageTurnEventSFX?.Post(gameObject);
        }
    }
    public void FlipPageLeft() {
        if (autoFlip.isActiveAndEnabled) {
            autoFlip.FlipLeftPage();
            CmdFlipPage(false);
            PageTurnEventSFX?.Post(gameObject);
        }
    }
    [Command]
    public void CmdFlipPage(bool right) {
        RpcFlipPage(right);
    }
    [ClientRpc]
    public void RpcFlipPage(bool right)
    {
        // The owner has already flipped locally, so it is skipped here to avoid a double page
        // turn.
        if (!hasAuthority)
        {
            if (right)
                autoFlip.FlipRightPage();
            else
                autoFlip.FlipLeftPage();
        }
    }
    /// <summary>
    /// Removes the hold and drop handlers added in Start.
    /// </summary>
    private void OnDestroy()
    {
        OnHold -= PrepareToOpenBook;
        OnDropped -= CloseBook;
    }
}
