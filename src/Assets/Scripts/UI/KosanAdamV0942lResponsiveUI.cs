/*
 * Re-lays out one of three UI screens whenever the screen size changes, sizing elements from a
 * child named SafeArea. LateUpdate compares the current width and height with the cached pair and
 * picks a layout by this GameObject's name. The new size is cached once SafeArea exists and the
 * screen is non-zero. OnEnable clears the cache, so re-enabling forces a pass. Each layout finds
 * children by path, sets their anchors or placement through a shared helper, and lines character
 * cards up in a horizontal row inside a scroll content, centring the row when it fits.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
public sealed class KosanAdamV0942lResponsiveUI : MonoBehaviour
{
    RectTransform safe;
    /// <summary>
    /// -1 never equals a real screen size, so the first LateUpdate always lays out.
    /// </summary>
    int lastWidth=-1;
    int lastHeight=-1;

    void OnEnable(){lastWidth=-1; lastHeight=-1;}

    /// <summary>
    /// Returns the RectTransform at a slash-separated path under parent, or null if the parent,
    /// child or component is missing.
    /// </summary>
    static RectTransform Rect(Transform parent,string relativePath)
    {
        Transform t=parent!=null?parent.Find(relativePath):null;
        return t!=null?t.GetComponent<RectTransform>():null;
    }

    static void Show(Transform parent,string path,bool visible)
    {
        Transform t=parent!=null?parent.Find(path):null;
        // SetActive is called only when the state differs; missing paths are ignored.
        if(t!=null&&t.gameObject.activeSelf!=visible)t.gameObject.SetActive(visible);
    }

    static void Anchors(RectTransform r,float x0,float y0,float x1,float y1)
    {
        if(r!=null) KosanAdamV0941UI.Anchors(r,new Vector2(x0,y0),new Vector2(x1,y1),Vector2.zero,Vector2.zero);
    }

    static void Place(RectTransform r,float x,float y,float w,float h)
    {
        if(r!=null) KosanAdamV0941UI.Place(r,x,y,w,h);
    }

    void LateUpdate()
    {
        // Layout runs once per resize rather than every frame.
        if(lastWidth==Screen.width&&lastHeight==Screen.height) return;
        safe=Rect(transform,"SafeArea");
        // Returning here leaves the cached size unchanged, so the pass is tried again next frame.
        if(safe==null||Screen.width<=0||Screen.height<=0) return;
        // Forces a canvas update so safe.rect reflects the new screen size before it is read.
        Canvas.ForceUpdateCanvases();
        // Clamped to at least 100 so the size math never starts from a collapsed safe area.
        float width=Mathf.Max(100f,safe.rect.width);
        float height=Mathf.Max(100f,safe.rect.height);
        // A square screen counts as portrait, because landscape needs width strictly greater than
        // height.
        bool land=Screen.width>Screen.height;
        // Any other name lays nothing out but still caches the size below.
        if(name=="V0941_Start") LayoutStart(width,height,land);
        else if(name=="V0941_GameOver") LayoutGameOver(width,height,land);
        else if(name=="V0941_Settings") LayoutSettings(width,height,land);
        lastWidth=Screen.width;
        lastHeight=Screen.height;
    }

    void LayoutStart(float w,float h,bool land)
    {
        // These are hidden on every pass, even if something re-enabled them in between.
        Show(safe,"Choose",false);Show(safe,"Hint",false);Show(safe,"Gestures",false);
        var dim=Rect(safe,"ScreenDim");
        if(dim!=null){var dimImg=dim.GetComponent<Image>();if(dimImg!=null)dimImg.color=new Color(0.012f,0.028f,0.065f,.20f);}

        Anchors(Rect(safe,"Logo"),land?.025f:.040f,land?.78f:.80f,land?.47f:.96f,land?.96f:.90f);
        Anchors(Rect(safe,"Street"),land?.040f:.090f,land?.70f:.756f,land?.46f:.910f,land?.79f:.795f);
        var scroll=Rect(safe,"CharactersScroll");
        if(scroll==null) return;
        if(land) Anchors(scroll,.515f,.22f,.975f,.65f);
        else     Anchors(scroll,.055f,.19f,.945f,.405f);
        var content=Rect(scroll,"Viewport/Content");
        if(content==null) return;
        // Estimates the viewport width from the scroll anchor span: .975-.515=.46 in landscape and
        // .945-.055=.89 in portrait.
        float viewWidth=w*(land?.46f:.89f);
        int count=content.childCount;
        float spacing=land?14f:16f;
        // Splits the viewport among the cards after the gaps and a 10-unit margin, capped at 192
        // or 245 and floored at 105 below. Example: portrait w=1000 with 4 cards gives view 890
        // and (890-48-10)/4=208.
        float itemWidth=Mathf.Min(land?192f:245f,(viewWidth-Mathf.Max(0,count-1)*spacing-10f)/Mathf.Max(1,count));
        itemWidth=Mathf.Max(105f,itemWidth);
        // Follows the safe-area height and is clamped between 150 and 300 or 340; portrait h=1800
        // gives 1800*.17=306.
        float itemHeight=Mathf.Min(land?300f:340f,h*(land?.33f:.17f));
        itemHeight=Mathf.Max(150f,itemHeight);
        float contentWidth=count*itemWidth+Mathf.Max(0,count-1)*spacing;
        content.anchorMin=content.anchorMax=new Vector2(0,.5f); content.pivot=new Vector2(0,.5f); content.anchoredPosition=Vector2.zero;
        // Content is never narrower than the viewport, and a longer row makes it scrollable.
        content.sizeDelta=new Vector2(Mathf.Max(viewWidth,contentWidth),itemHeight);
        // Centres a row that fits: with 4 cards of 208 and gaps of 16, the row is 880, so
        // left=(890-880)/2=5. A row wider than the viewport starts at 0.
        float left=Mathf.Max(0,(viewWidth-contentWidth)*.5f);
        for(int i=0;i<count;i++)
        {
            var item=content.GetChild(i).GetComponent<RectTransform>();
            if(item==null) continue;
            item.anchorMin=item.anchorMax=new Vector2(0,.5f); item.pivot=new Vector2(0,.5f);
            item.sizeDelta=new Vector2(itemWidth,itemHeight);
            item.anchoredPosition=new Vector2(left+i*(itemWidth+spacing),0);
            var name=item.Find("Name")?.GetComponent<TextMeshProUGUI>();
            if(name!=null)name.fontSize=land?26:29;
            var status=item.Find("Status")?.GetComponent<TextMeshProUGUI>();
            if(status!=null)status.fontSize=land?21:23;
        }
        Place(Rect(safe,"Play"),land?.745f:.50f,land?.10f:.078f,Mathf.Min(land?450f:820f,w*(land?.35f:.83f)),land?95f:117f);
    }

    void LayoutGameOver(float w,float h,bool land)
    {
        var card=Rect(safe,"ResultPanel/PremiumResultCard");
        if(card==null) return;
        // Child widths below are read from card.sizeDelta after this call.
        Place(card,.5f,.5f,Mathf.Min(land?1430f:920f,w*(land?.89f:.95f)),Mathf.Min(land?830f:1340f,h*(land?.91f:.82f)));
        if(!land)
        {
            Anchors(Rect(card,"Heading"),.04f,.87f,.96f,.96f);
            Anchors(Rect(card,"Subheading"),.07f,.79f,.93f,.85f);
            Anchors(Rect(card,"ScoreTitle"),.16f,.705f,.84f,.765f);
            Anchors(Rect(card,"FinalScore"),.06f,.595f,.94f,.715f);
            // Child names must match exactly, including their non-ASCII characters.
            Place(Rect(card,"Stat_GEÇİLEN ENGEL"),.275f,.51f,Mathf.Min(376f,card.sizeDelta.x*.42f),155f);
            Place(Rect(card,"Stat_EN İYİ PUAN"),.725f,.51f,Mathf.Min(376f,card.sizeDelta.x*.42f),155f);
            Place(Rect(card,"CoinStat"),.5f,.365f,Mathf.Min(790f,card.sizeDelta.x*.88f),106f);
            Place(Rect(card,"Replay"),.5f,.232f,Mathf.Min(730f,card.sizeDelta.x*.84f),112f);
            Place(Rect(card,"Settings"),.5f,.130f,Mathf.Min(590f,card.sizeDelta.x*.73f),84f);
            Place(Rect(card,"Close"),.5f,.053f,Mathf.Min(500f,card.sizeDelta.x*.64f),72f);
            // When an Exit child exists, Close is placed a second time so that it shares the
            // bottom row with Exit.
            if(Rect(card,"Exit")!=null){Place(Rect(card,"Close"),.28f,.053f,card.sizeDelta.x*.40f,72f);Place(Rect(card,"Exit"),.72f,.053f,card.sizeDelta.x*.40f,72f);}
        }
        else
        {
            Anchors(Rect(card,"Heading"),.06f,.84f,.94f,.96f);
            Anchors(Rect(card,"Subheading"),.53f,.77f,.96f,.85f);
            Anchors(Rect(card,"ScoreTitle"),.09f,.70f,.48f,.80f);
            Anchors(Rect(card,"FinalScore"),.06f,.47f,.49f,.72f);
            Place(Rect(card,"Stat_GEÇİLEN ENGEL"),.170f,.39f,Mathf.Min(300f,card.sizeDelta.x*.22f),115f);
            Place(Rect(card,"Stat_EN İYİ PUAN"),.425f,.39f,Mathf.Min(300f,card.sizeDelta.x*.22f),115f);
            Place(Rect(card,"CoinStat"),.295f,.170f,Mathf.Min(690f,card.sizeDelta.x*.47f),100f);
            // G\u00f6rselde Tekrar Oyna, Ayarlar ve Ana Ekran/\u00c7\u0131k sa\u011f panelde istiflenir.
            Place(Rect(card,"Replay"),.760f,.640f,Mathf.Min(500f,card.sizeDelta.x*.35f),115f);
            Place(Rect(card,"Settings"),.760f,.430f,Mathf.Min(500f,card.sizeDelta.x*.35f),100f);
            Place(Rect(card,"Close"),.760f,.230f,Mathf.Min(440f,card.sizeDelta.x*.30f),94f);
            // With Exit present, Close moves up and gets shorter so that Close and Exit stack in
            // the right column.
            if(Rect(card,"Exit")!=null){Place(Rect(card,"Close"),.760f,.28f,Mathf.Min(440f,card.sizeDelta.x*.30f),80f);Place(Rect(card,"Exit"),.760f,.13f,Mathf.Min(440f,card.sizeDelta.x*.30f),80f);}
        }
    }

    void LayoutSettings(float w,float h,bool land)
    {
        var card=Rect(safe,"SettingsFullScreen/SettingsCard");
        if(card==null) return;
        Place(card,.5f,.5f,Mathf.Min(land?1400f:920f,w*(land?.88f:.96f)),Mathf.Min(land?840f:1260f,h*(land?.93f:.85f)));
        Place(Rect(card,"Done"),.5f,land?.085f:.078f,Mathf.Min(land?550f:650f,card.sizeDelta.x*.72f),land?75:100);
        var choices=Rect(card,"CharacterChoices");
        if(choices==null)return;
        var content=Rect(choices,"Viewport/Content");
        if(content==null)return;
        // The viewport width is taken as 87% of the card width, not measured.
        float viewW=card.sizeDelta.x*.87f;
        int n=content.childCount; float sp=land?14:18;
        // This is the same fit rule as on the start screen, with caps of 200 or 245 but without
        // the 105 floor.
        float itemW=Mathf.Min(land?200:245,(viewW-Mathf.Max(0,n-1)*sp-10)/Mathf.Max(1,n));
        // Card height is fixed per orientation here rather than derived from the screen height.
        float itemH=land?185:270f; float w2=n*itemW+Mathf.Max(0,n-1)*sp;
        content.anchorMin=content.anchorMax=new Vector2(0,.5f);content.pivot=new Vector2(0,.5f);content.anchoredPosition=Vector2.zero;content.sizeDelta=new Vector2(Mathf.Max(viewW,w2),itemH);
        float left=Mathf.Max(0,(viewW-w2)*.5f);
        for(int i=0;i<n;i++){var item=content.GetChild(i).GetComponent<RectTransform>();if(item==null)continue;item.anchorMin=item.anchorMax=new Vector2(0,.5f);item.pivot=new Vector2(0,.5f);item.sizeDelta=new Vector2(itemW,itemH);item.anchoredPosition=new Vector2(left+i*(itemW+sp),0);}
    }
}
