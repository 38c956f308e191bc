/*
 * Runs a three-character board game on a tilemap. Each character's path tilemap becomes an ordered
 * list of cells, and pickups and hazards are placed along it by index. The characters then take
 * turns rolling and hopping along their own lists. Update starts one TurnWrapper coroutine at a
 * time, guarded by the isCountingDown, isMoving and canStartTurn flags, and TurnWrapper chains the
 * roll, the hops, the landing effect and the hand-off to the next turn. A landing's effect is
 * chosen from the route index alone (multiples of 27, 9, 6 and 3), by the same rules the spawner
 * uses to place objects. Susie's turns add a guess-the-number wait, speech lines and a glitch
 * level, which together with the round count can end the application.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine.InputSystem;

public class GridManager : MonoBehaviour
{
    [Header("Тайлмапы")]
    public Tilemap roadTilemap;   
    public Tilemap susiePathMap;  
    public Tilemap henryPathMap;  
    public Tilemap stegPathMap;   

    [Header("Настройки рандома")]
    public int defaultMinSteps = 1; 
    public int defaultMaxSteps = 6; 

    [Header("Персонажи")]
    public PlayerController susie;
    public CameraController camController; 
    public PlayerController henry; 
    public PlayerController steg;
    /// <summary>
    /// 0 is Susie, 1 is Henry and 2 is Steg. Lookups elsewhere pick the character, route, light
    /// prefab and lit-cell map either by this index or by comparing against the three
    /// PlayerController fields.
    /// </summary>
    private int currentTurnIndex = 0; 

    [Header("Префабы Сьюзи")]
    public GameObject susieHeart; 
    public GameObject susieLight; 
    public GameObject susieTrap;       
    public GameObject susieTrapSharp;  
    public GameObject susieSpawnPrefab;   

    [Header("Префабы Генри")]
    public GameObject henryHeart; 
    public GameObject henryLight; 
    public GameObject henryTrap;       
    public GameObject henryTrapSharp;  
    public GameObject henrySpawnPrefab;

    [Header("Префабы Стега")]
    public GameObject stegHeart; 
    public GameObject stegLight; 
    public GameObject stegTrap;       
    public GameObject stegTrapSharp;  
    public GameObject stegSpawnPrefab;

    /// <summary>
    /// Background colors the camera fades to at the start of each character's turn; they are also
    /// passed, with the text color, to the dice visualizer.
    /// </summary>
    private Color colorSusie = new Color(0.30f, 0.12f, 0.21f, 1f); 
    private Color colorSteg = new Color(0.12f, 0.21f, 0.30f, 1f);  
    private Color colorHenry = new Color(0.12f, 0.30f, 0.12f, 1f); 
    [Header("Цвета фона")]
    public Camera mainCam;

    [Header("Визуал Кубика")]
    public DiceRollVisualizerDebug diceVisualizer;
    public Color textSusie = Color.white; 
    public Color textHenry = Color.white; 
    public Color textSteg = Color.white; 

    [Header("Настройки шага")]
    public float stepDuration = 0.2f;
    public float jumpHeight = 0.5f;

    [Header("UI Хелсбары")]
    public UIHealthBar susieUI;
    public UIHealthBar henryUI;
    public UIHealthBar stegUI;

    [Header("Маски объектов")]
    public LayerMask heartLayer; 

    /// <summary>
    /// Ordered cells of each character's path, filled in Start; a character's currentPlatformIndex
    /// is an index into its own list.
    /// </summary>
    private List<Vector3Int> susieRoute = new List<Vector3Int>();
    private List<Vector3Int> henryRoute = new List<Vector3Int>();
    private List<Vector3Int> stegRoute = new List<Vector3Int>();

    /// <summary>
    /// Cells already lit for each character, mapped to the light object placed there, so a cell is
    /// lit at most once per character and can be unlit by key.
    /// </summary>
    private Dictionary<Vector3Int, GameObject> revealedTilesSusie = new Dictionary<Vector3Int, GameObject>();
    private Dictionary<Vector3Int, GameObject> revealedTilesHenry = new Dictionary<Vector3Int, GameObject>();
    private Dictionary<Vector3Int, GameObject> revealedTilesSteg = new Dictionary<Vector3Int, GameObject>();
    /// <summary>
    /// Every object this class instantiates (pickups, hazards, spawn markers, lights), kept so
    /// GenerateLevelObjects can destroy them; SafetyDestroy removes entries as they are destroyed.
    /// </summary>
    private List<GameObject> spawnedObjects = new List<GameObject>();

    /// <summary>
    /// isMoving and canStartTurn stop Update from starting a turn while one is running, and
    /// isCountingDown stops it until the opening countdown ends. isWaitingForDeathDisplay is public
    /// and makes a running turn wait until it clears.
    /// </summary>
    private bool isMoving = false;
    public bool isWaitingForDeathDisplay = false; 
    private bool canStartTurn = true; 
    private bool isCountingDown = true; 
/// <summary>
/// Route index of Susie's last reached multiple of 27; TeleportToStart sends her back here, while
/// the others are rounded down from their current index.
/// </summary>
private int lastCheckpointIndex = 0; 
    public TurnSequencer sequencer;
    public CameraGlitch glitch;
    /// <summary>
    /// Starts at 1 and increases after Steg's turn; it is passed to the sequencer and compared
    /// against 12 for the ending.
    /// </summary>
    public int roundNumber = 1;
 
	private void Start()
    {
        // Replaces any Inspector value with the main camera, which ChangeBGColor and the rage
        // shake use.
        mainCam = Camera.main;

        // Routes must exist before objects are spawned and characters are placed, since both read
        // them by index.
        BakeChainRoute(susiePathMap, susieRoute);
        BakeChainRoute(henryPathMap, henryRoute);
        BakeChainRoute(stegPathMap, stegRoute);

        if (susieUI != null) { susieUI.SetupHearts(3, 3); susieUI.SetActiveState(true); }
        if (henryUI != null) { henryUI.SetupHearts(3, 3); henryUI.SetActiveState(false); }
        if (stegUI != null) { stegUI.SetupHearts(3, 3); stegUI.SetActiveState(false); }

        GenerateLevelObjects();
		  
        // Each character starts on cell 0 of its route, which is lit at once; a character with an
        // empty route stays where it is.
        if (susie != null && susieRoute.Count > 0)
        {
            susie.currentPlatformIndex = 0;
            susie.transform.position = roadTilemap.GetCellCenterWorld(susieRoute[0]);
            LightUpTile(susieRoute[0], susie);
        }

        if (henry != null && henryRoute.Count > 0)
        {
            henry.currentPlatformIndex = 0;
            henry.transform.position = roadTilemap.GetCellCenterWorld(henryRoute[0]);
            LightUpTile(henryRoute[0], henry);
        }

        if (steg != null && stegRoute.Count > 0)
        {
            steg.currentPlatformIndex = 0;
            steg.transform.position = roadTilemap.GetCellCenterWorld(stegRoute[0]);
            LightUpTile(stegRoute[0], steg);
        }

        // Turns stay blocked until StartCountdownRoutine finishes and clears these flags.
        isMoving = true; 
        canStartTurn = false; 
        isCountingDown = true;
        isWaitingForDeathDisplay = false;

        if (camController != null && susie != null) { camController.SetTarget(susie.transform); }

       StartCoroutine(StartCountdownRoutine()); 
	}

    private void Update()
    {
        // At rage level 2 the camera gets a random x/y offset of up to 0.02 units every frame.
        if (susie.GetComponent<SusieSpeech>().RageLevel >= 2)
    {
        // Добавляем микро-сдвиг позиции камеры каждый кадр
        mainCam.transform.position += (Vector3)Random.insideUnitCircle * 0.02f; 
    }
        // TurnWrapper sets isMoving and canStartTurn in its first synchronous step, so this guard
        // lets only one turn coroutine start.
        if (isCountingDown || isMoving || !canStartTurn) return;

        PlayerController current = (currentTurnIndex == 0) ? susie : (currentTurnIndex == 1) ? henry : steg;
        List<Vector3Int> route = (currentTurnIndex == 0) ? susieRoute : (currentTurnIndex == 1) ? henryRoute : stegRoute;

        if (current != null && route.Count > 0) { StartCoroutine(TurnWrapper(current, route)); }

    }

    /// <summary>
    /// Only the bar of the character whose turn comes next is marked active.
    /// </summary>
    private void UpdateUIBarsState()
    {
        if (susieUI != null) susieUI.SetActiveState(currentTurnIndex == 0);
        if (henryUI != null) henryUI.SetActiveState(currentTurnIndex == 1);
        if (stegUI != null) stegUI.SetActiveState(currentTurnIndex == 2);
    }

    /// <summary>
    /// Destroys everything spawned earlier, lights included, then fills all three routes again.
    /// </summary>
    private void GenerateLevelObjects()
    {
        for (int i = spawnedObjects.Count - 1; i >= 0; i--)
        {
            if (spawnedObjects[i] != null) Destroy(spawnedObjects[i]);
        }
        spawnedObjects.Clear();

        SpawnRouteObjects(susieRoute, susieHeart, susieTrap, susieTrapSharp, susieSpawnPrefab);
        SpawnRouteObjects(henryRoute, henryHeart, henryTrap, henryTrapSharp, henrySpawnPrefab);
        SpawnRouteObjects(stegRoute, stegHeart, stegTrap, stegTrapSharp, stegSpawnPrefab);
    }

    /// <summary>
    /// Chooses one object per cell by index: cell 0 and multiples of 27 get the spawn marker, other
    /// multiples of 9 a trap, other multiples of 6 a heart, and the remaining multiples of 3 a
    /// sharp trap. For example, cells 9, 18 and 36 get traps, 6, 12 and 24 get hearts, 3, 15 and 21
    /// get sharp traps, and 27 and 54 get only the marker.
    /// </summary>
    private void SpawnRouteObjects(List<Vector3Int> route, GameObject heart, GameObject trap, GameObject trapSharp, GameObject spawnPrefab)
    {
        for (int i = 0; i < route.Count; i++)
        {
            Vector3Int cellPos = route[i];
            Vector3 worldPos = roadTilemap.GetCellCenterWorld(cellPos);

			
// This check must come first because 27 is also a multiple of 9 and 3; the continue skips the
// other branches for those cells.
if (i == 0 || (i > 0 && i % 27 == 0)) 
{
    if (spawnPrefab != null) 
        spawnedObjects.Add(Instantiate(spawnPrefab, worldPos, Quaternion.identity));
    
    if (i > 0) continue;
}

            else if (i > 0 && i % 9 == 0 && trap != null) 
            {
                GameObject spawnedTrap = Instantiate(trap, worldPos, Quaternion.identity);
                // Trap animations start disabled; CheckEndTurnObjects enables the trap's animator
                // and replays it when a character lands there.
                if (spawnedTrap.GetComponentInChildren<Animator>())
                {
                    spawnedTrap.GetComponentInChildren<Animator>().enabled = false; 
                }
                spawnedObjects.Add(spawnedTrap);
            }
            else if (i > 0 && i % 6 == 0 && heart != null) 
            {
                GameObject spawnedHeart = Instantiate(heart, worldPos, Quaternion.identity);
                // Gives the heart the prefab's name without the Clone suffix; TryCollectHeart
                // finds hearts by a name containing Heart.
                spawnedHeart.name = heart.name; 
                spawnedObjects.Add(spawnedHeart);
            }
           else if (i > 0 && i % 3 == 0 && i % 6 != 0 && i % 9 != 0 && trapSharp != null) 
            {
                spawnedObjects.Add(Instantiate(trapSharp, worldPos, Quaternion.identity));
            }
			
        }
    }

    /// <summary>
    /// Runs one full turn: camera and color setup, the roll, the hops and landing effect, any death
    /// display, the closing line, and the hand-off. It holds isMoving and canStartTurn for its
    /// whole run and releases them only at the end.
    /// </summary>
    private IEnumerator TurnWrapper(PlayerController p, List<Vector3Int> route)
    {
        isMoving = true; 
        canStartTurn = false; 
        int steps = 0;

        if (camController != null)
        {
            camController.ResetDamping();
            camController.SetTarget(p.transform);
            camController.SetZoom(true);

            // Colors follow the active character, with Steg's colors used for any other
            // controller.
            Color targetBG = (p == susie) ? colorSusie : (p == henry) ? colorHenry : colorSteg;
            Color targetText = (p == susie) ? textSusie : (p == henry) ? textHenry : textSteg;

            StartCoroutine(ChangeBGColor(targetBG, 1.2f));
            if (diceVisualizer != null) diceVisualizer.SetupColors(targetBG, targetText, 1.2f);

            // The roll waits until the camera reports that it has reached the new target.
            yield return StartCoroutine(camController.WaitForArrive());
        }

        // ---------------------------------------------------------
        // ИНТЕРАКТИВНАЯ МЕХАНИКА СЬЮЗИ: ТАЙМЕР И КЛАВИАТУРА
        // ---------------------------------------------------------
if (p == susie)
{
    // The guess below comes from Random.Range(1, 10), which excludes 10, so it is always 1 to 9,
    // each a digit key in GetKeyCodeByInt.
    yield return new WaitForSeconds(0.3f);

    // 1. Загадываем случайное число для предсказания
    int luckyNumber = Random.Range(1, 10); 

    // 2. Сьюзи объявляет своё предсказание ДО броска
    // Теперь опираемся на название диалога (ключ) из SusieSpeech (например "LuckyNumberRequest_9")
    yield return StartCoroutine(PlayCharacterSpeech(p, "LuckyNumberRequest_" + luckyNumber));

    // The loop runs once per frame until the matching key is pressed or the 10-second timeout
    // passes. Either way the roll comes from the sequencer with index 0, or from the default
    // range.
    float waitTimer = 0f;
    bool keyPressed = false;
    bool warned = false;

    while (!keyPressed)
    {
        // Проверяем нажатие цифровых клавиш на верхнем ряду
        if (Keyboard.current != null && Keyboard.current[GetKeyCodeByInt(luckyNumber)].wasPressedThisFrame)
        {
            // УГАДАЛ: Бросаем кубик стандартным способом через настройки глобальной сложности
            steps = (sequencer != null) ? sequencer.GetSteps(roundNumber, 0, defaultMinSteps, defaultMaxSteps) : Random.Range(defaultMinSteps, defaultMaxSteps + 1);
            keyPressed = true;
        }

        // deltaTime adds up across frames, so the warning fires once after 5 s and the forced roll
        // comes after 10 s.
        waitTimer += Time.deltaTime;

        // Если игрок завис на 5 секунд — легонькое предупреждение с глюком
        if (waitTimer > 5f && !warned)
        {
            // The null-conditional skips the line when Susie has no SusieSpeech.
            p.GetComponent<SusieSpeech>()?.Say("WaitWarning");
            warned = true;
        }

        // Если прождал 10 секунд — принудительный бросок со встроенным балансом сложности!
        if (waitTimer > 10f)
        {
            p.GetComponent<SusieSpeech>()?.Say("ForceRoll");
             if (glitch != null) { glitch.AddGlitch(0.05f); glitch.InstantGlitch(0.4f); } 
            
            // ПРИНУДИТЕЛЬНЫЙ БРОСОК: Берем базовые настройки шага
            steps = (sequencer != null) ? sequencer.GetSteps(roundNumber, 0, defaultMinSteps, defaultMaxSteps) : Random.Range(defaultMinSteps, defaultMaxSteps + 1);
            
            // Даем время игроку дочитать текст, прежде чем она оживет и прыгнет дальше!
            yield return new WaitForSeconds(1.0f);
            keyPressed = true;
        }

        yield return null;
    }
}
        else
        {
            // Умные враги прыгают по плану (своя настройка + легкий рандомный разброс самим Контроллером)
            yield return new WaitForSeconds(0.8f);
            // Henry and Steg pass their own turn index to the sequencer. Without a sequencer, the
            // +1 makes the exclusive int bound inclusive, giving 1 to 6 with the defaults.
            steps = (sequencer != null) ? sequencer.GetSteps(roundNumber, currentTurnIndex, defaultMinSteps, defaultMaxSteps) : Random.Range(defaultMinSteps, defaultMaxSteps + 1);
        }

        yield return StartCoroutine(ShowDiceRollRoutine(p, steps));

        // Only Susie comments on the roll; a result of 2 or less also raises the glitch level by
        // 0.05.
        if (p == susie)
        {
            yield return StartCoroutine(PlayCharacterSpeech(p, "Dice_" + steps));
             if (steps <= 2 && glitch != null) glitch.AddGlitch(0.05f);
        }

        // A zero or negative roll still moves one cell, so a turn advances unless the route has
        // ended.
        if (steps <= 0) steps = 1;
        yield return StartCoroutine(JumpRoutine(p, route, steps));
        if (diceVisualizer != null) diceVisualizer.ClearForNextPlayer(1.0f);
        while (isWaitingForDeathDisplay) yield return null;

        // The turn continues only after any DeathSequence clears isWaitingForDeathDisplay. A
        // missing PlayerHealth makes this comparison false, so the closing line is skipped.
        if (p.GetComponent<PlayerHealth>()?.currentHp > 0)
        {
            yield return StartCoroutine(PlayCharacterSpeech(p, "EndTurn"));
            yield return new WaitForSeconds(0.5f);
        }

        // After index 2 the turn wraps to Susie and a new round starts. Glitch intensity then sets
        // Susie's rage: above 0.3 up to 0.6 gives 1, and above 0.6 gives 2.
        currentTurnIndex++;
        if (currentTurnIndex > 2) 
        {
            currentTurnIndex = 0;
            roundNumber++; 
		SusieSpeech speech = susie.GetComponent<SusieSpeech>();
    if (glitch != null && speech != null)
    {
        if (glitch.targetIntensity > 0.3f && glitch.targetIntensity <= 0.6f) speech.SetRage(1);
        if (glitch.targetIntensity > 0.6f) speech.SetRage(2);
        
        // Критическая концовка по таймеру или заполнению шкалы глюков до предела
       if (glitch.targetIntensity >= 0.9f || roundNumber > 12)
        {
            // TheEndSequence clears the turn flags at once, so this turn ends here and leaves them
            // cleared.
            StartCoroutine(TheEndSequence());
            yield break;
        }
    }
	}

        // Reached only when the game goes on; releasing the flags here lets Update start the next
        // character's turn.
        UpdateUIBarsState(); 
        isMoving = false;
        canStartTurn = true;
    }

    /// <summary>
    /// Without a visualizer the roll still takes 1.2 s, so the pacing stays the same.
    /// </summary>
    private IEnumerator ShowDiceRollRoutine(PlayerController p, int result)
    {
        if (diceVisualizer != null)
        {
            yield return StartCoroutine(diceVisualizer.RollAnimation(result));
        }
        else
        {
            yield return new WaitForSeconds(1.2f);
        }
    }
/// <summary>
/// Hops one cell per step and stops early at the route's last cell, so a roll of 5 from index 24 on
/// a 27-cell route ends on 26. Only the final cell's effect is applied, through
/// CheckEndTurnObjects. Cells passed over have no effect, except that Susie records any multiple of
/// 27 she passes as her checkpoint.
/// </summary>
private IEnumerator JumpRoutine(PlayerController player, List<Vector3Int> route, int steps)
    {
        for (int i = 0; i < steps; i++)
        {
            if (player.currentPlatformIndex + 1 >= route.Count) break;

            player.currentPlatformIndex++;
if (player == susie && player.currentPlatformIndex % 27 == 0)
    {
    lastCheckpointIndex = player.currentPlatformIndex;
    }
            Vector3Int nextCell = route[player.currentPlatformIndex];
            LightUpTile(nextCell, player);
            
            yield return StartCoroutine(MoveToNode(player, nextCell));
        }

        yield return new WaitForSeconds(0.4f);
        yield return StartCoroutine(CheckEndTurnObjects(player, route));
    }

    /// <summary>
    /// Moves in a straight line while adding a sine arc on y that is zero at both ends and peaks at
    /// jumpHeight halfway. With stepDuration 0.2, at 0.1 s the character is at the midpoint and 0.5
    /// units higher at the default height. The last assignment places it exactly on the cell
    /// center.
    /// </summary>
    private IEnumerator MoveToNode(PlayerController player, Vector3Int cell)
    {
        Vector3 startPos = player.transform.position;
        Vector3 targetPos = roadTilemap.GetCellCenterWorld(cell);
        float elapsed = 0f;

        while (elapsed < stepDuration)
        {
            elapsed += Time.deltaTime;
            float nt = elapsed / stepDuration; 

            Vector3 pos = Vector3.Lerp(startPos, targetPos, nt);
            pos.y += Mathf.Sin(nt * Mathf.PI) * jumpHeight; 
            player.transform.position = pos;
            yield return null;
        }
        player.transform.position = targetPos;
    }

    /// <summary>
    /// Applies the effect of the landing cell, checking 27 before 9, 6 and 3 so a cell that matches
    /// several gets only the first, the same order the spawner uses. Cell 0 has no effect.
    /// </summary>
    private IEnumerator CheckEndTurnObjects(PlayerController player, List<Vector3Int> route)
    {
        int currentIndex = player.currentPlatformIndex;
        if (currentIndex <= 0) yield break;

        // 1. БОНУС НА ЧЕКПОИНТЕ (HEALING)
        if (currentIndex % 27 == 0) 
        {
            // The checkpoint heals 100 and re-creates the cell's light, removing it from the map
            // first because LightUpTile skips cells already in it.
            player.GetComponent<PlayerHealth>()?.Heal(100); 
            TurnOffTile(route[currentIndex], player);
            LightUpTile(route[currentIndex], player);
            TryCollectHeart(player);
            yield break;
        }

        // 2. ЛОВУШКА
        if (currentIndex % 9 == 0) 
        {
            // Finds the trap under the character by name: it must contain Trap but not Sharp, so
            // sharp traps are not animated here. Only the first match is played from its start.
            Collider2D[] hits = Physics2D.OverlapCircleAll(player.transform.position, 0.1f);
            foreach (var hit in hits)
            {
                if (hit.gameObject.name.Contains("Trap") && !hit.gameObject.name.Contains("Sharp"))
                {
                    Animator trapAnim = hit.GetComponentInChildren<Animator>();
                    if (trapAnim != null) 
                    {
                        trapAnim.enabled = true; 
                        trapAnim.Play(0, -1, 0f); 
                    }
                    break;
                }
            }
			
			
			

        // A trap landing raises Susie's glitch by 0.15. The speech starts without waiting, so it
        // plays during the knock-back.
        if (player == susie)
    {
        if (glitch != null) { glitch.AddGlitch(0.15f); glitch.InstantGlitch(0.8f); }
        StartCoroutine(PlayCharacterSpeech(player, "TrapBack"));
    }
			
            // Knocks the character back three cells, with a 30% chance of one damage.
            // MoveBackRoutine then applies the new cell's effect, so from 9 the character lands on
            // 6 (heart) and from 18 on 15 (sharp trap).
            yield return StartCoroutine(MoveBackRoutine(player, route, 3, (Random.value <= 0.3f))); 
            yield break;
        }

        // 3. СЕРДЕЧКО
        if (currentIndex % 6 == 0)
        {
            TryCollectHeart(player);
            yield break;
        }

        // 4. ИГЛЫ
        if (currentIndex % 3 == 0 && currentIndex % 6 != 0 && currentIndex % 9 != 0) 
        {
            var hp = player.GetComponent<PlayerHealth>();

    // ПРУЖИНА: Проверяем круг на точном значении, чтобы она не наносила повреждения при окончательном завершении уровня 12!
    if (player == susie && roundNumber >= 12) 
{ 
    // StopAllCoroutines halts every coroutine on this component, including the TurnWrapper running
    // this turn, so the turn flags stay as TheEndSequence sets them.
    StopAllCoroutines(); // Останавливаем основной контроллер GridManager полностью
    player.StopAllCoroutines(); // Останавливаем движение игрока Сьюзи
    StartCoroutine(TheEndSequence()); 
    yield break; 
}
    
                
    

    // Next come damage, a small glitch for Susie and a shake scaled by the remaining health. A
    // surviving character is then pushed one cell forward, which checks only for a heart, not for
    // another hazard.
    hp?.TakeDamage(1);
                
            if (player == susie && glitch != null) { glitch.AddGlitch(0.03f); glitch.InstantGlitch(0.2f); }
            VisualJuice juice = player.GetComponent<VisualJuice>();
            if (juice != null && hp != null)
            {
 if (glitch != null) glitch.PlayGlitchSound(); // Зацикливаем дрожащий звук глюков страха
    
    yield return StartCoroutine(juice.HitShake(0.06f, 0.6f, hp.currentHp, hp.maxHp)); 
    
    if (glitch != null) glitch.StopGlitchSound(); // Обрываем, когда эффект прошел

                
            }

            
            
              

            StartCoroutine(PlayCharacterSpeech(player, "TakeDamage")); 
            
            if (hp != null && hp.currentHp > 0)
            {
                yield return StartCoroutine(MoveForwardRoutine(player, route, 1, false));
            }
            yield break;
        
    }
}

/// <summary>
/// Ends the game: blocks new turns, drives the glitch to full, shakes Susie and plays the final
/// line, then calls Application.Quit after 4 s more; Quit has no effect in the editor.
/// </summary>
private IEnumerator TheEndSequence()
{
    // Устанавливаем жесткие флаги, чтобы больше ни один кубик не мог сдвинуться
    canStartTurn = false;
    isMoving = false;

    // Валим глюки, тряску и цветные помехи на абсолютный 100% артефактов прямо сейчас!
    if (glitch != null)
    {
        glitch.targetIntensity = 1.0f;
        glitch.StartFinalGlitchLoop();
            glitch.PlayGlitchSound(); // Зацикливаем статику на полную катушку навсегда!
    }

    // Включаем полную, не ослабевающую паническую тряску для Сьюзи
    VisualJuice juice = susie.GetComponent<VisualJuice>();
    // Started without waiting, so the shake runs alongside the scream.
    if (juice != null) StartCoroutine(juice.HitShake(0.8f, 6f, 0, 100));

    // Рампирующий финальный крик
    yield return StartCoroutine(PlayCharacterSpeech(susie, "FINAL_SCREAM"));
    
    // Оставляем пугать экран в течение еще 4-х невыносимых секунд
    yield return new WaitForSeconds(4.0f);
    
    // ВЫХОД ИЗ ПРИЛОЖЕНИЯ
    Application.Quit();
}

    /// <summary>
    /// Only indices that can hold a heart are checked: multiples of 6 that are not multiples of 9,
    /// plus multiples of 27 (so 6, 12, 24, 27 and 30, but not 18 or 36). The object must also sit
    /// in the character's own tilemap cell before it heals 1 and is removed. At most one heart is
    /// taken per call.
    /// </summary>
    private void TryCollectHeart(PlayerController player)
    {
        int index = player.currentPlatformIndex;
        
        if (index > 0 && ((index % 6 == 0 && index % 9 != 0) || (index % 27 == 0)))
        {
            Collider2D[] hits = Physics2D.OverlapCircleAll(player.transform.position, 0.01f);
            foreach (var hit in hits)
            {
                if (hit.gameObject.name.Contains("Heart"))
                {
                    Vector3Int playerCell = roadTilemap.WorldToCell(player.transform.position);
                    Vector3Int heartCell = roadTilemap.WorldToCell(hit.transform.position);
                    
if (playerCell == heartCell) 
{
    player.GetComponent<PlayerHealth>()?.Heal(1);
    SafetyDestroy(hit.gameObject);
    return;
}
}
}
}
    }

    /// <summary>
    /// Unlights the cells being left (for 3 steps from 9, cells 9, 8 and 7), then makes one long,
    /// high hop straight to the target, never below index 0. jumpHeight and stepDuration are shared
    /// fields, so they are scaled for this hop and restored after it. The landing cell's effect is
    /// then applied again, which can lead to further moves.
    /// </summary>
    private IEnumerator MoveBackRoutine(PlayerController player, List<Vector3Int> route, int stepsBack, bool takeDamage)
    {
        isMoving = true;
        int oldIndex = player.currentPlatformIndex;
        
        for (int i = 0; i < stepsBack; i++)
        {
            int hideIndex = oldIndex - i;
            if (hideIndex >= 0 && hideIndex < route.Count) TurnOffTile(route[hideIndex], player);
        }

        player.currentPlatformIndex = Mathf.Max(0, oldIndex - stepsBack);
        Vector3Int targetCell = route[player.currentPlatformIndex];
        
        float oldJump = jumpHeight;
        float oldDuration = stepDuration;
        jumpHeight *= 2.7f; 
        stepDuration *= 1.8f; 

        yield return StartCoroutine(MoveToNode(player, targetCell));

        jumpHeight = oldJump;
        stepDuration = oldDuration;

        if (takeDamage) player.GetComponent<PlayerHealth>()?.TakeDamage(1);
        yield return StartCoroutine(CheckEndTurnObjects(player, route));
    }

    /// <summary>
    /// Stops at the route's last cell and lights the target; unlike MoveBackRoutine, it checks only
    /// for a heart on arrival.
    /// </summary>
    private IEnumerator MoveForwardRoutine(PlayerController player, List<Vector3Int> route, int stepsForward, bool takeDamage)
    {
        player.currentPlatformIndex = Mathf.Min(route.Count - 1, player.currentPlatformIndex + stepsForward);
        Vector3Int targetCell = route[player.currentPlatformIndex];
        LightUpTile(targetCell, player);

        float oldJump = jumpHeight;
        float oldDuration = stepDuration;
        jumpHeight *= 2.0f; 
        stepDuration *= 1.5f; 

        yield return StartCoroutine(MoveToNode(player, targetCell));

        jumpHeight = oldJump;
        stepDuration = oldDuration;

        if (takeDamage) player.GetComponent<PlayerHealth>()?.TakeDamage(1);
        TryCollectHeart(player);
    }

/// <summary>
/// Public entry point that returns a character to a checkpoint and starts its death display. Susie
/// goes to her recorded checkpoint, and the others are rounded down to a multiple of 27: index 40
/// becomes 27 and 20 becomes 0.
/// </summary>
public void TeleportToStart(PlayerController p)
    {
        if (p == null) return;

        List<Vector3Int> route = (p == susie) ? susieRoute : (p == henry) ? henryRoute : stegRoute;
        Dictionary<Vector3Int, GameObject> revealed = (p == susie) ? revealedTilesSusie : (p == henry) ? revealedTilesHenry : revealedTilesSteg;

        int targetIndex = (p == susie) ? lastCheckpointIndex : (p.currentPlatformIndex / 27) * 27;
        targetIndex = Mathf.Clamp(targetIndex, 0, route.Count - 1);

        p.currentPlatformIndex = targetIndex;
        p.transform.position = roadTilemap.GetCellCenterWorld(route[targetIndex]);

        // Keys are copied first because TurnOffTile removes entries from the map during the loop.
        // Cells past the checkpoint are unlit; IndexOf returns -1 for cells not on this route, so
        // those stay lit.
        List<Vector3Int> keys = new List<Vector3Int>(revealed.Keys);
        foreach (Vector3Int key in keys)
        {
            if (route.IndexOf(key) > targetIndex) TurnOffTile(key, p);
        }
        // Lights the checkpoint if it has no light yet; an existing light is kept.
        LightUpTile(route[targetIndex], p);

        // DeathSequence raises isWaitingForDeathDisplay, which holds a running TurnWrapper before
        // it hands the turn on.
        StartCoroutine(DeathSequence(p));
    }

    /// <summary>
    /// Does nothing when the cell is already lit for this character or there is no light prefab;
    /// each new light is also added to spawnedObjects.
    /// </summary>
    private void LightUpTile(Vector3Int cellPosition, PlayerController p)
    {
        Dictionary<Vector3Int, GameObject> dict = (p == susie) ? revealedTilesSusie : (p == henry) ? revealedTilesHenry : revealedTilesSteg;
        if (dict.ContainsKey(cellPosition)) return;

        GameObject lightPrefab = (p == susie) ? susieLight : (p == henry) ? henryLight : stegLight;
        if (lightPrefab != null)
        {
            Vector3 worldPos = roadTilemap.GetCellCenterWorld(cellPosition);
            GameObject playerLight = Instantiate(lightPrefab, worldPos, Quaternion.identity);
            dict[cellPosition] = playerLight;
            spawnedObjects.Add(playerLight); 
        }
    }

    private void TurnOffTile(Vector3Int pos, PlayerController p)
    {
        Dictionary<Vector3Int, GameObject> dict = (p == susie) ? revealedTilesSusie : (p == henry) ? revealedTilesHenry : revealedTilesSteg;
        if (dict.ContainsKey(pos)) { SafetyDestroy(dict[pos]); dict.Remove(pos); }
    }

    /// <summary>
    /// Builds the path by a greedy nearest-neighbour walk: it starts at the tile with the smallest
    /// x, then y, and keeps taking the closest unvisited tile. Steps up to distance 2 are accepted,
    /// so diagonals (about 1.41) and one-cell gaps (exactly 2) are bridged. A larger gap stops the
    /// walk and leaves the remaining tiles off the route. Ties go to the tile found first in the
    /// bounds scan, since OrderBy keeps input order.
    /// </summary>
    private void BakeChainRoute(Tilemap map, List<Vector3Int> routeList)
    {
        if (map == null) return;
        routeList.Clear(); 

        List<Vector3Int> unvisited = new List<Vector3Int>();
        foreach (var pos in map.cellBounds.allPositionsWithin) if (map.HasTile(pos)) unvisited.Add(pos);
        if (unvisited.Count == 0) return;

        Vector3Int currentPos = unvisited.OrderBy(p => p.x).ThenBy(p => p.y).First();
        routeList.Add(currentPos);
        unvisited.Remove(currentPos);

        while (unvisited.Count > 0) 
        {
            Vector3Int nextPos = unvisited.OrderBy(p => Vector3Int.Distance(currentPos, p)).First();
            float dist = Vector3Int.Distance(currentPos, nextPos);
            if (dist > 2f) break; 
            routeList.Add(nextPos);
            unvisited.Remove(nextPos);
            currentPos = nextPos;
        }
    }

    /// <summary>
    /// Holds the game for 1 s, Susie's opening line and 1 s more, then releases turns with Susie
    /// first.
    /// </summary>
    private IEnumerator StartCountdownRoutine()
    {
        isCountingDown = true;
        
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(PlayCharacterSpeech(susie, "StartGame"));
        yield return new WaitForSeconds(1f); 
        
        isCountingDown = false;
        isMoving = false; 
        canStartTurn = true; 
        currentTurnIndex = 0; 
        
        UpdateUIBarsState(); 
    }

    /// <summary>
    /// Keeps isWaitingForDeathDisplay set for the speech plus 3 s while the camera eases to the
    /// character.
    /// </summary>
    private IEnumerator DeathSequence(PlayerController p)
    {
        isWaitingForDeathDisplay = true;
        if (camController != null) { camController.SetTargetSmooth(p.transform, 1.5f); camController.SetZoom(true); }
        yield return StartCoroutine(PlayCharacterSpeech(p, "Death"));
        yield return new WaitForSeconds(3.0f);
        isWaitingForDeathDisplay = false;
    }

    /// <summary>
    /// Waits 1.5 s after starting the line, but only when the character has a SusieSpeech;
    /// otherwise it ends at once and adds no delay.
    /// </summary>
    private IEnumerator PlayCharacterSpeech(PlayerController p, string moment)
    {
        SusieSpeech speech = p.GetComponent<SusieSpeech>();
        if (speech != null)
        {
            speech.Say(moment); 
            yield return new WaitForSeconds(1.5f);
        }
    }

    /// <summary>
    /// Lets other components block or release turn starts; Update starts a turn only when isMoving
    /// is false.
    /// </summary>
    public void SetIsMoving(bool moving)
    {
        isMoving = moving;
    }

    /// <summary>
    /// Fades from whatever color the camera has now; the last assignment lands exactly on the
    /// target once the time has passed.
    /// </summary>
    private IEnumerator ChangeBGColor(Color targetColor, float duration)
    {
        if (mainCam == null) yield break;
        float elapsed = 0;
        Color startColor = mainCam.backgroundColor;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            mainCam.backgroundColor = Color.Lerp(startColor, targetColor, elapsed / duration);
            yield return null;
        }
        mainCam.backgroundColor = targetColor;
    }

    /// <summary>
    /// Removes the object from spawnedObjects before destroying it, so the list keeps no reference
    /// to it.
    /// </summary>
    private void SafetyDestroy(GameObject obj)
    {
        if (obj != null)
        {
            if (spawnedObjects.Contains(obj)) spawnedObjects.Remove(obj);
            Destroy(obj);
        }
    }

/// <summary>
/// Maps 1 to 9 to the top-row digit keys; any other value falls back to Digit1.
/// </summary>
private Key GetKeyCodeByInt(int number)
{
    switch (number)
    {
        case 1: return Key.Digit1;
        case 2: return Key.Digit2;
        case 3: return Key.Digit3;
        case 4: return Key.Digit4;
        case 5: return Key.Digit5;
        case 6: return Key.Digit6;
        case 7: return Key.Digit7;
        case 8: return Key.Digit8;
        case 9: return Key.Digit9;
        default: return Key.Digit1;
    }
}
}
