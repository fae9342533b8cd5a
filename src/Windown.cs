/*
 * Runs a pop-up info window whose pages of text are typed out one character at a time, for one of
 * four topics. Start hides the window, and SelectScript fills every page's Script text once.
 * WindowOpening turns a status code into a topic index, flies the window in from a per-status
 * anchor and reveals it, then ScrollPage slides a strip of pages to PageNum, types that page and
 * plays its audio clips. NextPage and BackPage change PageNum, which the running scroll follows,
 * and PageAnimSpeed shows the current page at once. WindowCloesing stops every coroutine and
 * sound, then flies the window back, while the shared tween tp and Menu's WindowIsShow and
 * WindowIsPlaying flags track what is animating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BelteMex.Tween;

public class Windown : MonoBehaviour
{
    #region Script

    /// <summary>
    /// Holds the latest tween started through StartTween. NextPage and BackPage ignore input while
    /// it plays, so a page change can't begin during the opening or a page snap.
    /// </summary>
    TweenParameter tp;
    public Menu Menu;
    public AudioSource AudioSource;
    public Button Next, Back;
    public CanvasGroup AnimCG, WindowCG, BlakcCG;
    /// <summary>
    /// Traget_Image is the strip of pages that ScrollPageIE slides horizontally. WindowImage is the
    /// window body that flies between WindowPos and the center.
    /// </summary>
    public RectTransform WindowImage, Traget_Image;
    /// <summary>
    /// WindowTarget is indexed by the Status passed to OpeningIE, so it needs an entry at every
    /// status used. AnimBlackObjcet needs two entries, and both are animated in the opening reveal.
    /// </summary>
    public RectTransform[] WindowTarget, AnimBlackObjcet = new RectTransform[2];

    /// <summary>
    /// Val is the selected topic index into WindowWord (0 to 3), and PageNum is the whole page
    /// being shown or scrolled to. TotalPages sets the strip length, with one page 1770 units wide,
    /// and it must be positive because ScrollPageIE divides by it.
    /// </summary>
    public int Val, PageNum, TotalPages;
    /// <summary>
    /// Fractional page position currently on screen. ScrollPageIE moves it toward PageNum, and
    /// CloesingIE resets it to 0 along with the strip.
    /// </summary>
    public float OldPageNum;
    public WindowWord[] WindowWord;
    /// <summary>
    /// Anchor the window flies in from and returns to, copied from WindowTarget[Status] at each
    /// opening.
    /// </summary>
    Vector2 WindowPos;


    #region PageAnim

    /// <summary>
    /// The running typing or reveal coroutine for the current page, kept so that a scroll, a skip
    /// or closing can stop it.
    /// </summary>
    IEnumerator PageAnimIE;

    /// <summary>
    /// Hiding all three groups and turning off their raycast blocking leaves the window invisible
    /// and lets clicks pass through until OpeningIE shows it. SelectScript runs here because
    /// CloesWindow and OpeningIE index the WordCont and Script arrays it allocates.
    /// </summary>
    void Start()
    {
        CanvasGroup[] a = new CanvasGroup[] { AnimCG, WindowCG, BlakcCG };
        foreach (CanvasGroup s in a)
        {
            s.alpha = 0f;
            s.blocksRaycasts = false;
        }

        SelectScript();
    }

    /// <summary>
    /// Builds every topic's text once. It shows only topic Val's scene objects, sizes each Word's
    /// Script and WordCont to its Message count, clears the Text fields, then fills Script by topic
    /// index. A page needs at least as many Texts as its highest written Script index plus one;
    /// topic 1 writes Word[8].Script[0..8], so it needs nine Words and nine Texts on that page.
    /// </summary>
    void SelectScript()
    {
        foreach (WindowWord ww in WindowWord)
        {
            foreach (Word w in ww.Word)
            {
                w.Sce.SetActive(false);
            }
        }

        foreach (Word w in WindowWord[Val].Word)
        {
            w.Sce.SetActive(true);
        }

        for (int i = 0; i < WindowWord.Length; i++)
        {
            for (int j = 0; j < WindowWord[i].Word.Length; j++)
            {
                WindowWord[i].Word[j].Script = new string[WindowWord[i].Word[j].Message.Length];
            }

            foreach (Word w in WindowWord[i].Word)
            {
                w.WordCont = new int[w.Message.Length];
                for (int j = 0; j < w.WordCont.Length; j++)
                {
                    w.WordCont[j] = 0;
                }

                foreach (Text t in w.Message)
                {
                    t.text = string.Empty;
                }
            }

            // Each case matches a WindowWord index, and Script[0] of each page holds its heading.
            // Numbered pages put each label and its text in consecutive entries, so they need
            // matching consecutive Text objects.
            switch (i)
            {
                case 0:
                    WindowWord[i].Word[0].Script[0] = "潮汐能";
                    WindowWord[i].Word[0].Script[1] = "想一想，海洋中的能源，除了潮汐之外還有什麼可利用的呢？";

                    WindowWord[i].Word[1].Script[0] = "潮汐能是什麼？";

                    WindowWord[i].Word[1].Script[1] = "\u3000\u3000潮汐能是海洋能的一種，是目前海洋能技術中最成熟的。" +
                        "他利用海水漲潮、退潮時水的移動，推動發電機發電。" +
                        "\n\n\u3000\u3000漲潮時，將海水儲存起來，到了退潮時，再放出海水，利用高、低潮位之間的落差，推動水輪機旋轉，帶動發電機發電。";

                    WindowWord[i].Word[2].Script[0] = "潮汐能是什麼？";

                    WindowWord[i].Word[2].Script[1] = "\u3000\u3000但潮汐發電的潮差必須超過三公尺，" +
                        "才能達到大規模發電，因此對於地理位置要求嚴格，" +
                        "並不是每個國家或地區都可以擁有的發電方式。";

                    WindowWord[i].Word[3].Script[0] = "海洋能是什麼？";

                    WindowWord[i].Word[3].Script[1] = "\u3000\u3000海洋佔了地球面積的七成，是地球生命的起源，也蘊藏著豐富的能源等著人們來發現使用。" +
                        "\n\n\u3000\u3000海洋的能源，可分成由於太陽熱能造成的海洋溫差能、波浪運動產生的波浪能、海洋洋流流動速度形成的海流能、利用不同鹽度變化轉換的鹽差能以及月亮造成漲潮退潮現象發電的潮汐能幾種。";

                    WindowWord[i].Word[4].Script[0] = "海洋能的優點";
                    WindowWord[i].Word[4].Script[1] = "1.";
                    WindowWord[i].Word[4].Script[2] = "海洋能取之不盡，用之不竭，不用擔心來源。";
                    WindowWord[i].Word[4].Script[3] = "2.";
                    WindowWord[i].Word[4].Script[4] = "不需要消耗燃料、不會排放溫室氣體或汙染物，非常乾淨環保。";
                    WindowWord[i].Word[4].Script[5] = "3.";
                    WindowWord[i].Word[4].Script[6] = "海洋溫差穩定、潮汐變化有規律可循，容易掌握。";
                    WindowWord[i].Word[4].Script[7] = "4.";
                    WindowWord[i].Word[4].Script[8] = "將發電廠建立在海中或海邊，對人們的生活影響較小。";

                    WindowWord[i].Word[5].Script[0] = "海洋能的缺點";
                    WindowWord[i].Word[5].Script[1] = "1.";
                    WindowWord[i].Word[5].Script[2] = "建立從海洋到陸地的輸電設備成本高昂。";
                    WindowWord[i].Word[5].Script[3] = "2.";
                    WindowWord[i].Word[5].Script[4] = "對水中或沿岸的生態系統有可能造成影響。";
                    WindowWord[i].Word[5].Script[5] = "3.";
                    WindowWord[i].Word[5].Script[6] = "部分蓋在海洋中央的發電設備，可能會影響船隻的行進。";
                    WindowWord[i].Word[5].Script[7] = "4.";
                    WindowWord[i].Word[5].Script[8] = "在海中建造發電廠，施工困難度高。";

                    break;

                case 1:
                    WindowWord[i].Word[0].Script[0] = "核能";
                    WindowWord[i].Word[0].Script[1] = "想一想，你真的了解核能嗎？\n我們是否需要核能呢？";

                    WindowWord[i].Word[1].Script[0] = "核能是什麼？";
                    WindowWord[i].Word[1].Script[1] = "\u3000\u3000核能是經由質量的轉化而從原子核釋放出來的能量，主要透過核分裂與核融合反應釋放能量。";

                    WindowWord[i].Word[2].Script[0] = "核分裂";
                    WindowWord[i].Word[2].Script[1] = "\u3000\u3000核分裂是指由重的原子（鈾－２３５）加熱後分裂成較輕的原子互相撞擊而產生能量的一種核反應形式，" +
                        "將水加熱使其變成蒸氣，推動氣輪機或發電機發電。" +
                        "\n\n\u3000\u3000但如果溫度太高，反應爐會熔毀而造成嚴重災害，因此通常會使用由硼製成的控制棒來降低分裂的速度，" +
                        "原子彈以及核能發電廠的能量來源都是核分裂。";

                    WindowWord[i].Word[3].Script[0] = "核融合";
                    WindowWord[i].Word[3].Script[1] = "\u3000\u3000核融合和核分裂剛好相反，他是由質量小的原子，在超高溫和高壓下，發生原子核互相聚合作用，" +
                        "生成質量更重的新原子核，並在生成的過程中伴隨著巨大的能量釋放的一種核反應形式。" +
                        "太陽本身的發光發熱便是來自核融合反應。";

                    WindowWord[i].Word[4].Script[0] = "核融合";
                    WindowWord[i].Word[4].Script[1] = "\u3000\u3000核融合幾乎不會帶來放射性污染等環境問題，其原料可直接取自海水，可說是很理想的能源之一。" +
                        "然而目前科學家仍在努力研究如何控制核融合反應，因此尚無法真正開始使用此種方式發電。";

                    WindowWord[i].Word[5].Script[0] = "為什麼我們需要使用核能？";
                    WindowWord[i].Word[5].Script[1] = "\u3000\u3000雖然目前石油和煤炭仍是人類主要使用的能源，但這兩種能源皆是屬於非再生能源，" +
                        "終究會有枯竭的一天，我們必須積極尋找可穩定使用的替代能源。" +
                        "\n\n\u3000\u3000在自然界中，水力、風力、太陽能、地熱、潮汐能都是可再利用的能源，但這些再生能源多受限於地理環境因素，" +
                        "只能在有限的條件下開發，因此目前技術上已成熟並且能大規模開發使用的替代能源，唯有核能。" +
                        "\n\n\u3000\u3000全世界目前約有３２個國家的４８０座商用核子反應爐在運轉，每日提供全人類所需電力的１７％，並且由於諸如成本低廉且環保乾淨等諸多優點，" +
                        "在能源市場的佔有率正逐漸成長。";

                    WindowWord[i].Word[6].Script[0] = "核能發電的優點";
                    WindowWord[i].Word[6].Script[1] = "1.";
                    WindowWord[i].Word[6].Script[2] = "核能發電不會排放大量的污染物質到大氣中，不會造成空氣污染。";
                    WindowWord[i].Word[6].Script[3] = "2.";
                    WindowWord[i].Word[6].Script[4] = "核能發電無需使用氧來燃燒，故不會產生加重地球溫室效應的二氧化碳。";
                    WindowWord[i].Word[6].Script[5] = "3.";
                    WindowWord[i].Word[6].Script[6] = "核燃料為鈾，它存在於地殼中，可經採礦取得，鈾的能量密度高，" +
                        "故核電廠所使用的燃料體積小，運輸與儲存都很方便。";

                    WindowWord[i].Word[7].Script[0] = "核能發電的優點";
                    WindowWord[i].Word[7].Script[1] = "4.";
                    WindowWord[i].Word[7].Script[2] = "在核能發電的成本中，燃料費用佔比低，" +
                        "成本不易受到國際經濟情勢影響，較其他發電方法來得穩定。";
                    WindowWord[i].Word[7].Script[3] = "5.";
                    WindowWord[i].Word[7].Script[4] = "核能發電只需要利用極少量的鈾燃料就能產生巨大的電力，是一般化石燃料能量的數千萬倍。";

                    WindowWord[i].Word[8].Script[0] = "核能發電的缺點與危機";
                    WindowWord[i].Word[8].Script[1] = "1.";
                    WindowWord[i].Word[8].Script[2] = "安全性問題顧慮高，在核電廠的反應器內含有大量的放射性物質，一旦發生事故，影響範圍將非常廣大，" +
                        "影響時間也將非常久遠，造成生態與人類的傷害。";
                    WindowWord[i].Word[8].Script[3] = "2.";
                    WindowWord[i].Word[8].Script[4] = "核能發電廠使用將水加熱變蒸氣的方式來發電，因此會比一般化石燃料電廠排放更多廢熱水，" +
                        "故核電廠的熱污染（水溫不正常上升）較為嚴重，熱汙染雖然未含有害物質，但水溫上升仍有可能因此影響水中生態。";
                    WindowWord[i].Word[8].Script[5] = "3.";
                    WindowWord[i].Word[8].Script[6] = "核電廠使用過之核廢料，雖然體積不大，但因具有相當高的輻射線，一旦外洩將造成生態與人類的傷害，" +
                        "故必須慎重處理。";
                    WindowWord[i].Word[8].Script[7] = "4.";
                    WindowWord[i].Word[8].Script[8] = "由於核電廠需要建立完善的防護系統以避免放射性物質擴散，因此核電廠的建廠成本遠高於其他化石燃料電廠。";
                    break;

                case 2:
                    WindowWord[i].Word[0].Script[0] = "生質能";
                    WindowWord[i].Word[0].Script[1] = "想一想，動畫中的貨車在做什麼呢？";

                    WindowWord[i].Word[1].Script[0] = "生質能是什麼？";

                    WindowWord[i].Word[1].Script[1] = "\u3000\u3000「生質能」是人類史上最早的能量來源。" +
                        "\n\n\u3000\u3000早在遠古時代，人們就懂得利用鑽木取火得到生質能源。";

                    WindowWord[i].Word[2].Script[0] = "現代的生質能";

                    WindowWord[i].Word[2].Script[1] = "\u3000\u3000現代的生質能，" +
                        "則是利用像是植物、動物糞便、都市廢水等生質物，" +
                        "經過轉化反應，產生固態、氣態或液態的燃料，最後變成電能或熱能之類的可用能源提供給人們使用。";

                    WindowWord[i].Word[3].Script[0] = "生質能的優點";

                    WindowWord[i].Word[3].Script[1] = "\u3000\u3000生質能最大的優點特色是可循環利用，" +
                        "如植物在成長過程中，吸收陽光、二氧化碳、水後產生出氧氣。" +
                        "當植物轉化為生質燃料，產生能源時，釋放出的二氧化碳會回到大氣中，不額外增加二氧化碳排放量。因此生質能的二氧化碳淨排放量為零，非常環保。";

                    WindowWord[i].Word[4].Script[0] = "生質能的缺點";

                    WindowWord[i].Word[4].Script[1] = "\u3000\u3000生質能的缺點一開始是會發生與人爭糧的糧食衝突問題，後來雖然解決了，但高昂的成本卻也限制了普及發展，" +
                        "因此目前的生質能研究，以透過汙水養殖藻類產生出的氣態燃料為主。" +
                        "\n\n\u3000\u3000希望有一天，我們都可以使用到環保又便宜的新能源。";

                    break;

                case 3:
                    WindowWord[i].Word[0].Script[0] = "水力";
                    WindowWord[i].Word[0].Script[1] = "想一想，你知道動畫中的水力發電方式嗎？\n除此之外還有沒有別種方法呢？";

                    WindowWord[i].Word[1].Script[0] = "水力發電是什麼？";
                    WindowWord[i].Word[1].Script[1] = "\u3000\u3000水力發電使用「水」當作能源，屬於可以再生，並且不會產生有害物質的一種發電方式。" +
                        "\n\n\u3000\u3000不管是東方還是西方的人們，都從很早以前就學會利用水來產生能源，例如漢代就發明了利用河水流動來轉動水車幫助舂米。";

                    WindowWord[i].Word[2].Script[0] = "水力發電的方式";

                    WindowWord[i].Word[2].Script[1] = "\u3000\u3000水力發電是利用水從高處往低處流動時產生的衝力來帶動發電機發電，又分成三種方式：";
                    WindowWord[i].Word[2].Script[2] = "1.";
                    WindowWord[i].Word[2].Script[3] = "川流式：如水車。利用河川的水流來帶動運轉，雖然發電量較少，但是成本低，對環境影響也較小。";

                    WindowWord[i].Word[3].Script[0] = "水力發電的方式";
                    WindowWord[i].Word[3].Script[1] = "2.";
                    WindowWord[i].Word[3].Script[2] = "蓄水池式：如水庫或天然湖泊。利用湖泊或人工水庫，累積一定的水量後再放水發電，可以提供穩定的電力供給。";
                    WindowWord[i].Word[3].Script[3] = "3.";
                    WindowWord[i].Word[3].Script[4] = "抽蓄式：依照水潭地勢高低建立上池與下池兩個大的儲水池，在白天時由上池放水發電，發電後的水流回下池，" +
                        "到了夜晚則將下池的水再抽回上池，循環利用。";

                    WindowWord[i].Word[4].Script[0] = "水力發電的優點";

                    WindowWord[i].Word[4].Script[1] = "1.";
                    WindowWord[i].Word[4].Script[2] = "在多雨的國家（如台灣），水力發電不需要仰賴國外進口，是值得依賴的供電方式。";
                    WindowWord[i].Word[4].Script[3] = "2.";
                    WindowWord[i].Word[4].Script[4] = "水力發電不會產生額外的環境汙染，是非常乾淨的能源。";
                    WindowWord[i].Word[4].Script[5] = "3.";
                    WindowWord[i].Word[4].Script[6] = "水力發電的使用成本低，可提供人民廉價的電力。";
                    WindowWord[i].Word[4].Script[7] = "4.";
                    WindowWord[i].Word[4].Script[8] = "能依靠洩洪來控制洪水氾濫，並提供灌溉用水，甚至能改善河流航運帶動整體經濟。";


                    WindowWord[i].Word[5].Script[0] = "水力發電的缺點";
                    WindowWord[i].Word[5].Script[1] = "\u3000\u3000若要以水力發電作為主要電力來源，則必須興建水壩／水庫，" +
                        "不但耗費時間長、建築費用高、興建過程中還會導致地貌改變破壞原有生態，" +
                        "對環境影響巨大，因此必須審慎評估，以求能將成本與對自然的傷害降到最低。";
                    break;
            }
        }
    }

    /// <summary>
    /// Public entry point; the animation runs as a coroutine, so the caller returns at once.
    /// </summary>
    public void WindowOpening(int St)
    {
        StartCoroutine(OpeningIE(St));
    }

    /// <summary>
    /// Status 3, 5 and 6 select topics 1, 2 and 3, and any other value selects topic 0. Status
    /// itself still indexes WindowTarget for the start position.
    /// </summary>
    public IEnumerator OpeningIE(int Status)
    {
        int titCont = 0;
        if (Status == 3)
        {
            titCont = 1;
        }
        else if (Status == 5)
        {
            titCont = 2;
        }
        else if (Status == 6)
        {
            titCont = 3;
        }

        Val = titCont;

        // CloesWindow hides every topic's scene objects and clears flags and text, so Val's
        // objects are turned back on right after. It zeroes only the first two counters of each
        // page, which is why the loop below zeroes them all.
        foreach (WindowWord ww in WindowWord)
        {
            ww.CloesWindow();
        }

        foreach (Word w in WindowWord[Val].Word)
        {
            w.Sce.SetActive(true);
        }

        // The bound of 4 assumes WindowWord has at least four topics. Zeroing the counters
        // together with clearing the text makes PageWord retype each page from its first
        // character.
        for (int i = 0; i < 4; i++)
        {
            foreach (Word w in WindowWord[i].Word)
            {
                for (int j = 0; j < w.WordCont.Length; j++)
                {
                    w.WordCont[j] = 0;
                }

                foreach (Text t in w.Message)
                {
                    t.text = string.Empty;
                }
            }
        }

        // The window starts at the target anchor with zero-size black rects, and both page buttons
        // stay disabled until the reveal ends.
        WindowPos = WindowTarget[Status].anchoredPosition;
        WindowImage.anchoredPosition = WindowTarget[Status].anchoredPosition;
        AnimBlackObjcet[0].sizeDelta = Vector2.zero;
        AnimBlackObjcet[1].sizeDelta = Vector2.zero;

        Next.interactable = false;
        Back.interactable = false;

        foreach (Word w in WindowWord[Val].Word)
        {
            w.Sce.SetActive(true);
        }

        // Blocking raycasts on all three groups makes the window catch clicks while it is shown.
        CanvasGroup[] CG = new CanvasGroup[] { AnimCG, WindowCG, BlakcCG };
        foreach (CanvasGroup cg in CG)
        {
            cg.alpha = 1f;
            cg.blocksRaycasts = true;
        }

        Menu.WindowIsShow = true;
        Menu.WindowIsPlaying = true;
        // In phase one (0.6 s) the window travels from the anchor to the center while scaling from
        // 0 to 0.2. In phase two (0.4 s) it grows to full size, and each phase waits on
        // tp.IsPlaying before the next starts.
        tp = this.StartTween(0.6f, (o, t, s) =>
        {
            WindowImage.anchoredPosition = Vector2.Lerp(WindowPos, Vector2.zero, t);
            WindowImage.localScale = Vector3.Lerp(Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f), t);
        });

        while (tp.IsPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        tp = this.StartTween(0.4f, (o, t, s) =>
        {
            WindowImage.localScale = Vector3.Lerp(new Vector3(0.2f, 0.2f, 0.2f), Vector3.one, t);
        });

        while (tp.IsPlaying)
        {
            yield return new WaitForEndOfFrame();
        }
        // PageNum is reset before the reveal, so the strip and buttons begin at the first page.
        PageNum = 0;
        // The first 40% of the tween widens AnimBlackObjcet[0] from 0 to 1200 at height 10. The
        // remaining 60% grows its height to 650 and AnimBlackObjcet[1] to 600; at t = 0.7, (0.7 -
        // 0.4) / 0.6 = 0.5, giving heights 330 and 300.
        tp = this.StartTween(1.2f, (o, t, s) =>
        {
            if (t <= 0.4f)
            {
                AnimBlackObjcet[0].sizeDelta = Vector2.Lerp(new Vector2(0, 10), new Vector2(1200, 10), t / 0.4f);
            }

            else
            {
                AnimBlackObjcet[0].sizeDelta = Vector2.Lerp(new Vector2(1200, 10), new Vector2(1200, 650), (t - 0.4f) / 0.6f);
                AnimBlackObjcet[1].sizeDelta = Vector2.Lerp(new Vector2(1150, 0), new Vector2(1150, 600), (t - 0.4f) / 0.6f);
            }

        });

        while (tp.IsPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        // Back stays disabled because the window opens on page 0. ScrollPage then types page 0 and
        // plays its audio, with no sliding when OldPageNum is already 0.
        Menu.WindowIsPlaying = false;

        Next.interactable = true;
        Back.interactable = false;

        ScrollPage();
    }

    public void WindowCloesing()
    {
        StartCoroutine(CloesingIE());
    }

    /// <summary>
    /// Stops the opening or page tween, the typing coroutine and the audio before animating, so
    /// nothing writes to the window while it leaves.
    /// </summary>
    public IEnumerator CloesingIE()
    {
        if (tp.IsPlaying)
        {
            tp.StopTween();
            tp = null;
        }

        if (PageAnimIE != null)
        {
            StopCoroutine(PageAnimIE);
            PageAnimIE = null;
        }

        StopingAudio();
        AudioSource.Stop();

        // WindowIsShow drops to false at once, while WindowIsPlaying stays true until the exit
        // animation finishes.
        Menu.WindowIsShow = false;
        Menu.WindowIsPlaying = true;
        AnimCG.alpha = 0f;
        tp = this.StartTween(0.3f, (o, t, s) =>
        {
            AnimCG.alpha = Mathf.Lerp(1, 0, t);
        });

        while (tp.IsPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        // LerpUnclamped keeps any overshoot of the easeInBack curve, which Vector2.Lerp would
        // clamp to the segment between center and anchor.
        tp = this.StartTween(1, (o, t, s) =>
        {
            WindowImage.anchoredPosition = Vector2.LerpUnclamped(Vector2.zero, WindowPos, t);
        }, TweenFunctionType.easeInBack);

        // This second 1 s tween is not stored in tp, so it runs alongside the move and ends with
        // it. Multiplying t by 2 makes the backdrop fully transparent halfway through (t = 0.5
        // gives Lerp(1, 0, 1) = 0), while the window shrinks to nothing over the whole second.
        this.StartTween(1, (o, t, s) =>
        {
            BlakcCG.alpha = Mathf.Lerp(1, 0, t * 2);
            WindowImage.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
        });

        while (tp.IsPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        // Resetting the strip and OldPageNum to 0 lets the next opening start on page 0 without
        // sliding.
        Menu.WindowIsPlaying = false;
        CanvasGroup[] CG = new CanvasGroup[] { AnimCG, WindowCG, BlakcCG };
        foreach (CanvasGroup cg in CG)
        {
            cg.alpha = 0f;
            cg.blocksRaycasts = false;
        }

        Traget_Image.anchoredPosition = Vector2.zero;
        OldPageNum = 0;
        yield break;
    }

    /// <summary>
    /// Ignored while the tracked tween plays. Next is disabled on reaching the last page, index
    /// Word.Length - 1; with six pages that happens when PageNum becomes 5.
    /// </summary>
    public void NextPage()
    {
        if (tp.IsPlaying)
        {
            return;
        }

        PageNum++;

        if (PageNum == WindowWord[Val].Word.Length - 1)
        {
            Next.interactable = false;
        }

        Back.interactable = true;
        ScrollPage();
    }

    /// <summary>
    /// Mirrors NextPage: Back is disabled on reaching page 0, and Next is enabled again.
    /// </summary>
    public void BackPage()
    {
        if (tp.IsPlaying)
        {
            return;
        }

        PageNum--;

        if (PageNum == 0)
        {
            Back.interactable = false;
        }

        Next.interactable = true;
        ScrollPage();
    }

    IEnumerator ScrollIE;
    /// <summary>
    /// A new scroll starts only when none is running. Otherwise the running ScrollPageIE rereads
    /// PageNum every step, so extra clicks just move its goal.
    /// </summary>
    void ScrollPage()
    {
        if (!IsScrolling)
        {
            if (ScrollIE != null)
            {
                StopCoroutine(ScrollIE);
                ScrollIE = null;
            }

            ScrollIE = ScrollPageIE();
            StartCoroutine(ScrollIE);
        }
    }

    bool IsScrolling = false;
    /// <summary>
    /// Moves OldPageNum toward PageNum by Time.deltaTime * 1.5 pages per step and places the strip
    /// at x = -1770 * OldPageNum, the Lerp of 0 to -1770 * TotalPages by OldPageNum / TotalPages;
    /// at 2.5 pages that is -4425. Within 0.1 page, a 0.3 s tween snaps to the exact page and ends
    /// the loop. Only then does the landed page start typing and playing audio.
    /// </summary>
    IEnumerator ScrollPageIE()
    {
        IsScrolling = true;

        // Typing and audio of the page being left stop before sliding. WordCont and the Text keep
        // what was typed, so coming back to an unfinished page resumes at the next character.
        if (PageAnimIE != null)
        {
            StopCoroutine(PageAnimIE);
            PageAnimIE = null;
        }

        StopingAudio();

        while (OldPageNum != PageNum)
        {
            if (Mathf.Abs(PageNum - OldPageNum) <= 0.1f)
            {
                Vector2[] pos = new Vector2[2];
                pos[0] = Traget_Image.anchoredPosition;
                // The target x is -1770 * PageNum. The snap's tween is stored in tp, so NextPage
                // and BackPage ignore clicks until it ends and PageNum can't change mid-snap.
                pos[1] = Vector2.Lerp(new Vector2(0, 0), new Vector2(1770 * -TotalPages, 0), (float)PageNum / TotalPages);

                tp = this.StartTween(0.3f, (o, t, s) =>
                {
                    Traget_Image.anchoredPosition = Vector2.Lerp(pos[0], pos[1], t);
                });

                while (tp.IsPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }

                OldPageNum = PageNum;
            }

            else
            {
                if (OldPageNum < PageNum)
                {
                    OldPageNum += Time.deltaTime * 1.5f;
                }

                else if (OldPageNum > PageNum)
                {
                    OldPageNum -= Time.deltaTime * 1.5f;
                }

                else if (Mathf.Abs(PageNum - OldPageNum) <= Time.deltaTime * 1.2f)
                {
                    OldPageNum = PageNum;
                }

                Traget_Image.anchoredPosition = Vector2.Lerp(new Vector2(0, 0), new Vector2(1770 * -TotalPages, 0), OldPageNum / TotalPages);
            }

            yield return new WaitForFixedUpdate();
        }

        IsScrolling = false;

        PageAnim(PageNum);
        PlayingAudio();
    }

    /// <summary>
    /// A page already fully typed or revealed keeps its text. Otherwise any running typing stops,
    /// and PageWord starts for this page of the current topic.
    /// </summary>
    void PageAnim(int PageNum)
    {
        if (WindowWord[Val].Word[PageNum].PageWordOn || WindowWord[Val].Word[PageNum].OverWordOn)
        {
            return;
        }

        if (PageAnimIE != null)
        { 
            StopCoroutine(PageAnimIE);
            PageAnimIE = null;
        }

        PageAnimIE = WindowWord[Val].PageWord(PageNum);
        StartCoroutine(PageAnimIE);
    }

    void PlayingAudio()
    {
        AudioIE = PlayingAudioIE();
        StartCoroutine(AudioIE);
    }

    void StopingAudio()
    {
        if (AudioIE != null)
        {
            StopCoroutine(AudioIE);
            AudioIE = null;
        }

        AudioSource.Stop();
    }

    #region word
    IEnumerator AudioIE;
    /// <summary>
    /// Plays the current page's clips one after another, waiting for each to stop; an empty array
    /// ends at once. StopingAudio cancels this coroutine and the source together.
    /// </summary>
    IEnumerator PlayingAudioIE()
    {
        AudioClip[] AudioClip = WindowWord[Val].Word[PageNum].WordAudio;

        foreach (AudioClip AC in AudioClip)
        {
            AudioSource.clip = AC;
            AudioSource.time = 0f;
            AudioSource.Play();

            while (AudioSource.isPlaying)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        yield break;
    }


    /// <summary>
    /// Unless the page was already revealed, stops typing and shows every Script entry in full
    /// through OverWordAnim. PageNum changes before the slide, so this can act on the page being
    /// scrolled to.
    /// </summary>
    public void PageAnimSpeed()
    {
        if (WindowWord[Val].Word[PageNum].OverWordOn)
        {
            return;
        }

        if (PageAnimIE != null)
        {
            StopCoroutine(PageAnimIE);
            PageAnimIE = null;
        }

        PageAnimIE = WindowWord[Val].OverWordAnim(PageNum);
        StartCoroutine(PageAnimIE);
    }
    #endregion
    #endregion

    #endregion
}

/// <summary>
/// One topic, whose Words are its pages in order; the coroutines below index them by page number.
/// </summary>
[System.Serializable]
public class WindowWord
{
    #region Script
    public Word[] Word;

    /// <summary>
    /// Resets every page to untyped and hidden. It zeroes WordCont[0] and WordCont[1] only, so each
    /// page needs at least two counters, which SelectScript gives when a page has two or more
    /// Texts.
    /// </summary>
    public void CloesWindow()
    {
        foreach (Word w in Word)
        {
            w.PageWordOn = false;
            w.OverWordOn = false;
            w.Sce.SetActive(false);
            w.WordCont[0] = 0;
            w.WordCont[1] = 0;

            foreach (Text t in w.Message)
            {
                t.text = string.Empty;
            }
        }
    }

    #region PageWord
    /// <summary>
    /// Appends one character of Script[i] to Message[i] every 0.1 s, finishing each Text before the
    /// next, so a 20-character entry takes 2 s. WordCont[i] counts the characters already shown,
    /// which lets a stopped run resume. PageWordOn is set only once every entry is complete.
    /// </summary>
    public IEnumerator PageWord(int C)
    {
        float WaitTime = 0.1f;

        for (int i = 0; i < Word[C].Message.Length; i++)
        {
            while (Word[C].WordCont[i] < Word[C].Script[i].Length)
            {
                Word[C].Message[i].text += Word[C].Script[i][Word[C].WordCont[i]];
                Word[C].WordCont[i]++;
                yield return new WaitForSeconds(WaitTime);
            }
        }

        Word[C].PageWordOn = true;
        yield break;
    }


    /// <summary>
    /// Sets both flags and fills each Text with its whole Script at once, ending in one step.
    /// WordCont is left as is, and the flags stop PageAnim from retyping the page until CloesWindow
    /// clears them.
    /// </summary>
    public IEnumerator OverWordAnim(int C)
    {
        Word[C].PageWordOn = true;
        Word[C].OverWordOn = true;
        for (int i = 0; i < Word[C].Message.Length; i++)
        {
            Word[C].Message[i].text = Word[C].Script[i];
        }

        yield break;
    }
    #endregion
    #endregion
}

[System.Serializable]
public class Word
{
    #region Script
    /// <summary>
    /// Scene object for this page, shown only while its topic is selected.
    /// </summary>
    public GameObject Sce;
    public AudioClip[] WordAudio;
    /// <summary>
    /// Text targets typed in order; Script and WordCont line up with them by index and are sized
    /// from this array.
    /// </summary>
    public Text[] Message;
    [HideInInspector]
    public int[] WordCont;
    [HideInInspector]
    public bool PageWordOn, OverWordOn;
    [HideInInspector]
    public string[] Script;
    #endregion
}
