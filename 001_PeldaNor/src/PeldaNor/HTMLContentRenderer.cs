/*
 * Renders a downloaded HTML content package inside a UniWebView and connects the page to native
 * navigation, sound, avatar selection and speech recording. A refresh from the navigation store
 * schedules an item. After a delay the item's cached folder path is stored, and the next Update
 * attaches the webview callbacks and starts a coroutine. That coroutine parses descriptor.json,
 * injects bundled images, scripts and styles into the package once, and loads index.html from
 * disk. When the first load completes the view slides in; Update then unloads the home scene and
 * pauses time. The page sends messages as URL paths, and the native side answers by evaluating
 * JavaScript calls such as buttonPressed, showButton and gamificationParameters, until
 * CloseWebView restores state and reopens the catalog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AssetBundles;
using Flux;
using PeldaNor.Cache;
using PeldaNor.Flux;
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;

namespace PeldaNor
{
	/// <summary>
	/// Most state is kept in flags that Update, the coroutines and the webview callbacks all read.
	/// The order in which those flags are set and cleared decides when rendering, cleanup and
	/// closing happen.
	/// </summary>
	public class HTMLContentRenderer : MonoBehaviour, IFluxStoreObserver
	{
		public UniWebView webview;
		/// <summary>
		/// ShowButtons reads this to choose between briefly showing the close button and hiding it.
		/// It starts true.
		/// </summary>
		private bool isBackButtonVisible = true;
		public AudioRecorder audioRecorder;
		public AudioSource audioSource;
		private float audioRecorderMaximumTime = 10f;

		/// <summary>
		/// Written as jquery.js into any package that does not already have that file; see
		/// InjectJqueryIntoHTMLFile.
		/// </summary>
		public TextAsset JQueryContents;

		/// <summary>
		/// Parsed from the package's descriptor.json by loadDescriptorFromContentPath at the start
		/// of each render.
		/// </summary>
		private HTMLContentDescriptor contentDescriptor;
		/// <summary>
		/// Set by UpdateContent when the page reports a contentupdate.
		/// </summary>
		private HTMLContentScene currentScene;
		private HTMLContentStep currentStep;
		/// <summary>
		/// Holds the step that was current before the last contentupdate, so its speech can be
		/// stopped.
		/// </summary>
		private HTMLContentStep previousStep;

		/// <summary>
		/// Folder of the unpacked package. A non-null value that has not yet been rendered is what
		/// makes Update start rendering, and CloseWebView sets it back to null.
		/// </summary>
		string htmlContentPathToBeRendered;

		/// <summary>
		/// Used to build custom speech paths and to pass the item id to the page.
		/// </summary>
		private CatalogItem currentItem;

		/// <summary>
		/// RefreshScene computes these visibility flags and ShowButtons sends them to the page.
		/// </summary>
		private bool areStoryButtonsVisible;
		private bool isPreviousStepButtonVisible;
		private bool isNextStepButtonVisible;
		private bool isStopButtonVisible;
		/// <summary>
		/// ShowOrHideAudioRecoderButtons reads these three flags to decide which recording controls
		/// appear.
		/// </summary>
		private bool isCurrentlyRecordingSound;
		private bool isCurrentlyPlayingPreviouslyRecordedSound;
		private bool isInRecordingMode;
		/// <summary>
		/// Set as soon as a render starts so that Update does not start it again. CloseWebView
		/// clears it.
		/// </summary>
		private bool alreadyRendering;

		/// <summary>
		/// When true, SpeechFullPath prefers the recording made for customSpeechAvatar over the
		/// packaged speech.
		/// </summary>
		private bool customSpeech = false;
		/// <summary>
		/// Null means the content's own narration is used. It is set when an avatar is picked for
		/// listening or for recording.
		/// </summary>
		private AvatarWithOwnerID? customSpeechAvatar;
		/// <summary>
		/// Read mode and recording mode set this to true. The home page resets it to false.
		/// </summary>
		private bool isSpeechMuted = false;
		/// <summary>
		/// Saved before CleanupPreviousScene drops the frame rate to 1, so that CloseWebView can
		/// restore it.
		/// </summary>
		private int originalApplicationTargetFrameRate;

		/// <summary>
		/// Set by the completion callback of the show animation, so Update unloads the home scene
		/// only after the webview covers it.
		/// </summary>
		private bool shouldCleanupPreviousScene;
		/// <summary>
		/// Set after CleanupPreviousScene runs so that Update does not run it again.
		/// </summary>
		private bool alreadyCleanedPreviousScene;

		/// <summary>
		/// Makes OnLoadComplete react only to the first load after a render. Later page navigations
		/// do not show the view again.
		/// </summary>
		private bool isWebviewBeingShown = false;
		/// <summary>
		/// True only after the show animation finishes. Until then the back key is ignored.
		/// </summary>
		private bool isWebviewFullyVisible = false;

		/// <summary>
		/// Maps each sound id to one AudioSource component on this GameObject. PlayAudio adds
		/// entries and StopAudio removes and destroys them. Step speech is keyed by its relative
		/// path, and descriptor sounds are keyed by their sound id.
		/// </summary>
		Dictionary<string, AudioSource> audioSourcesForAudioIDs = new Dictionary<string, AudioSource>();

		void Awake() {

			// Remote webview debugging is enabled only in the Quality environment.
			if ( EnvironmentStore.Instance.environment == Environment.Quality ) {
				EnableRemoteDebugOnAndroid();
			}

		}

		void Update(){

			// If we need to render something and we haven't rendered before -> run the setup code
			if (!alreadyRendering && htmlContentPathToBeRendered != null ) {
				// Setup runs before the coroutine so that the load and message handlers are
				// attached before Load is called at the end of RenderContentWithPath.
				Setup ();
				// RenderContentWithPath sets alreadyRendering before its first yield, so this
				// branch is not taken again on the next frame.
				StartCoroutine ( RenderContentWithPath(htmlContentPathToBeRendered) );
			}
			else if ( shouldCleanupPreviousScene && !alreadyCleanedPreviousScene ) {
				// If we need to cleanup and we haven't done so before -> do the cleanup
				CleanupPreviousScene ();
				// Reset the flag!
				shouldCleanupPreviousScene = false;
				alreadyCleanedPreviousScene = true;
			}

		}

		void OnEnable(){
			// Registering here and unregistering in OnDisable means Refresh is only called while
			// this component is enabled.
			AppNavigationStore.Instance.RegisterObserver (this);
		}

		void OnDisable(){
			AppNavigationStore.Instance.UnregisterObserver (this);
		}

		/// <summary>
		/// Called by the navigation store through the observer interface. Only items flagged as
		/// HTML content are scheduled. The wait uses the scene navigator's delay before a scene
		/// change.
		/// </summary>
		public void Refresh(IFluxEvent refreshEvent){

			CatalogItem itemToBeRendered = AppNavigationStore.Instance.contentItemToRender;
			if (itemToBeRendered != null && itemToBeRendered.isHTMLContent) {
				StartCoroutine (SetItemToBeRendered (itemToBeRendered, SceneNavigator.Instance.WaitingTimeBeforeSceneChange));
			}
		}


		/// <summary>
		/// After the delay, looks up the item's download URL in the cache, whose stored value is
		/// the package's local folder. Assigning htmlContentPathToBeRendered hands the work over to
		/// Update. On a cache miss the field keeps its earlier value and only an error is logged.
		/// </summary>
		private IEnumerator SetItemToBeRendered(CatalogItem itemToRender, float delay){

			yield return new WaitForSeconds (delay);
			this.currentItem = itemToRender;

			object contentRelativeHTML;
			// Should be in cache
			var isInCache = CacheManager.Instance.IsResourceInCache(itemToRender.downloadURL, out contentRelativeHTML);
			if (isInCache) {
				htmlContentPathToBeRendered = (string)contentRelativeHTML;
			}
			else {
				DebugAGExtensionMethods.LogError(this, "Resource should be in cache but it isn't " + itemToRender.downloadURL);
			}
		}

		string CircumventUniWebview2MACOSXEditorCacheProblem(string SourcePath){
			string destPath = SourcePath + Guid.NewGuid().ToString();
			Directory.CreateDirectory(destPath);

			//Now Create all of the directories
			foreach (string dirPath in Directory.GetDirectories(SourcePath, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dirPath.Replace(SourcePath, destPath));

			//Copy all the files & Replaces any files with the same name
			foreach (string newPath in Directory.GetFiles(SourcePath, "*.*",SearchOption.AllDirectories))
				File.Copy(newPath, newPath.Replace(SourcePath, destPath), true);

			return destPath;
		}

		/// <summary>
		/// Reads descriptor.json from the package root. If the file is missing, File.ReadAllText
		/// throws, and the coroutine ends before anything is loaded.
		/// </summary>
		private void loadDescriptorFromContentPath(string htmlContentPath){

			string htmlContentDescriptorPath = htmlContentPath + "/descriptor.json";
			string descriptorContents = File.ReadAllText (htmlContentDescriptorPath);

			JSONNode jsonDescriptor = JSON.Parse (descriptorContents);
			contentDescriptor = new HTMLContentDescriptor (jsonDescriptor);
		}

		/// <summary>
		/// Registering the http scheme routes such links to OnReceivedMessage, which is how the
		/// page sends its commands. The webview's own back-button handling is turned off, and the
		/// back key is handled in OnReceivedKeyCode instead.
		/// </summary>
		void Setup() {
			webview.AddUrlScheme ("http");
			webview.OnReceivedMessage += Webview_OnReceivedMessage;
			webview.OnLoadComplete += OnLoadComplete;
			webview.OnReceivedKeyCode += OnReceivedKeyCode;
			webview.backButtonEnable = false;
		}

		/// <summary>
		/// Reverses Setup. CloseWebView calls it so that the next Setup does not attach a second
		/// copy of each handler.
		/// </summary>
		void RemoveCallbacks() {
			if (webview != null) {
				webview.OnReceivedMessage -= Webview_OnReceivedMessage;
				webview.OnLoadComplete -= OnLoadComplete;
				webview.OnReceivedKeyCode -= OnReceivedKeyCode;
			}
		}

		void OnReceivedKeyCode(UniWebView webView, int keyCode) {
			// 4 is the Android key code for the back key.
			int BACK_BUTTON = 4;
			if ( keyCode == BACK_BUTTON && isWebviewFullyVisible ){
				CloseWebView ();
			}
		}

		/// <summary>
		/// Runs for every page load in the webview, so the isWebviewBeingShown guard is what keeps
		/// later loads from showing the view again. The success flag is only logged.
		/// </summary>
		void OnLoadComplete(UniWebView webView, bool success, string loadingUrl) {

			// If the webview is already being shown, ignore load complete callback
			if (isWebviewBeingShown) {
				return;
			}

			isWebviewFullyVisible = false;
			isWebviewBeingShown = true;
			// The view slides in from the bottom over 0.4 seconds. Cleanup of the old scene is
			// requested only from the completion callback, so the home scene stays behind the
			// webview until it is fully covered.
			webview.Show (false, UniWebViewTransitionEdge.Bottom, 0.4f, () => {
				shouldCleanupPreviousScene = true;
				isWebviewFullyVisible = true;
			});

			this.Log ("OnLoadComplete " + loadingUrl + " sucesss " + success);
		}

		/// <summary>
		/// Called from Update once the webview covers the screen. The renderer scene must be made
		/// active before the home scene is unloaded, and the home scene's asset bundle is named by
		/// the lower-cased scene name. A frame rate of 1 and a time scale of 0 keep Unity nearly
		/// idle behind the webview; CloseWebView restores both.
		/// </summary>
		void CleanupPreviousScene(){

			SceneManager.SetActiveScene(SceneManager.GetSceneByName(AppScene.HTMLRendererScene));
			SceneManager.UnloadScene (AppScene.NewHomeSceneName);
			AssetBundleManager.UnloadAssetBundle (AppScene.NewHomeSceneName.ToLower());

			CacheManager.Instance.ClearMemCache ();

			Resources.UnloadUnusedAssets ();
			Application.targetFrameRate = 1;

			DBManager.Instance.FlushRequests ();
			Time.timeScale = 0f;
		}

		void InsertAvatarInSelectionList(AvatarWithOwnerID avatarWithOwnerId){

			string kQueryTemplate = "addAvatarToSelectionList(\"{0}\",\"{1}\",\"{2}\")";
			var query = string.Format (kQueryTemplate, avatarWithOwnerId.ownerID, EscapeJavaScriptString (avatarWithOwnerId.avatar.ImgPortrait), EscapeJavaScriptString (avatarWithOwnerId.avatar.Name));

			this.Log ("Executing js" + query);
			webview.EvaluatingJavaScript (query);

		}

		private static string EscapeJavaScriptString(string value){
			if (value == null) {
				return string.Empty;
			}
			var builder = new System.Text.StringBuilder (value.Length);
			foreach (char c in value) {
				if (c < 0x20 || c == '\\' || c == '\'' || c == '"' || c == '/' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029') {
					builder.AppendFormat ("\\u{0:x4}", (int)c);
				} else {
					builder.Append (c);
				}
			}
			return builder.ToString ();
		}

		IEnumerator RenderContentWithPath(string htmlContentPath) {
			// Save the original value, will be used to recover the value afterwards
			originalApplicationTargetFrameRate = Application.targetFrameRate;

			// Ensure we don't try to render it again until we close the webview
			alreadyRendering = true;
			// The spinner is turned off because the webview stays hidden until OnLoadComplete
			// slides it in.
			webview.SetShowSpinnerWhenLoading (false);

			// Load content descriptor
			loadDescriptorFromContentPath (htmlContentPath);

			// The res_peldanor folder is the marker that injection has already happened. It is
			// created before any file is copied into it, so a package whose copy was interrupted
			// still counts as injected.
			if (ShouldInjectHTMLAssetsIntoContent () && !HasAlreadyInjectedHTMLAssetsIntoContent (htmlContentPath)) {
				// The copy is awaited so that every file exists before the HTML files are
				// rewritten to reference it.
				yield return StartCoroutine (InjectBundledResourcesToHtmlContent (htmlContentPath));
				InjectPeldaNorJavascriptIntoContent (htmlContentPath);
				InjectPeldaNorStylesIntoContent (htmlContentPath);
			}

			string indexFilePath = htmlContentPath + "/index.html";
			// jQuery injection runs on every render, including content without scenes. Its own
			// check for jquery.js keeps it from writing the file more than once per package.
			InjectJqueryIntoHTMLFile(indexFilePath, htmlContentPath);

			// Reset webview cache
			webview.CleanCache ();
			// Load local file

			string escapedURL = Uri.EscapeUriString ("file://" + indexFilePath);
			webview.Load (escapedURL);
		}

		bool ShouldInjectHTMLAssetsIntoContent(){
			// Content whose descriptor has no scenes gets no injected buttons, scripts or styles.
			return contentDescriptor.scenes.Count > 0;
		}

		bool HasAlreadyInjectedHTMLAssetsIntoContent (string htmlContentPath){
			string peldaNorInjectedResourcesFolderPath = htmlContentPath + "/res_peldanor";
			return Directory.Exists (peldaNorInjectedResourcesFolderPath);
		}

		void UpdateContent(string sceneID, string stepID){

			// previousStep must capture the old step before it is replaced, because RefreshScene
			// stops that step's speech. ShowButtons then sends the visibility flags that
			// RefreshScene just computed.
			previousStep = currentStep; // Save the previous step, will be needed in order to stop playing the sound

			currentScene = contentDescriptor.sceneWithID (sceneID);
			currentStep = currentScene.StepWithID (stepID);

			RefreshScene ();
			ShowButtons();

		}

		void RefreshScene(){

			areStoryButtonsVisible = false;
			// Story buttons appear only on the home page of FREE content, and the check below
			// turns them off in recording mode.
			if (contentDescriptor.isHomepage (currentScene.identifier, currentStep.identifier) && contentDescriptor.contentType == HTMLContentDescriptor.ContentType.FREE) {
				areStoryButtonsVisible = true;
			}

			if (contentDescriptor.langDirection == HTMLContentDescriptor.LangDirection.LTR) {
				isNextStepButtonVisible = currentStep.nextButton;
				isPreviousStepButtonVisible = currentStep.previousButton;
			}
			else {
				// For right-to-left content the descriptor's next and previous flags are swapped.
				// A step with nextButton true and previousButton false therefore shows only the
				// previous-step button.
				isNextStepButtonVisible = currentStep.previousButton;
				isPreviousStepButtonVisible = currentStep.nextButton;
			}

			if (isInRecordingMode) {
				areStoryButtonsVisible = false;
			}

			RefreshCurrentlyPlayedSpeech ();
		}

		void RefreshCurrentlyPlayedSpeech(){

			// Recording mode mutes narration. The home-page check below runs afterwards, so on the
			// home page the speech is always unmuted and recording mode is left.
			if (isInRecordingMode) {
				isSpeechMuted = true;
			}
			
			if (contentDescriptor.isHomepage(currentScene.identifier, currentStep.identifier) ) {
				isSpeechMuted = false;
				isCurrentlyPlayingPreviouslyRecordedSound = false;
				isInRecordingMode = false;
			}

			if (previousStep != null) {
				string previousSpeech = previousStep.speech;
				// The previous speech is stopped by its relative path, which is the same key
				// PlayAudio used when it started that speech.
				if (previousSpeech != null)
					StopAudio (previousSpeech);
			}

			if (!isSpeechMuted && currentStep != null ) {

				string speechRelativePath = currentStep.speech;
				if (speechRelativePath != null) {
					string speechFullPath = SpeechFullPath (customSpeechAvatar, currentItem, currentScene.identifier, currentStep.identifier, speechRelativePath);
					// The relative path is used as the audio id, while the full path may point to
					// a custom recording.
					StartCoroutine(PlayAudio (speechRelativePath, speechFullPath, false));
				}
			}

		}

		/// <summary>
		/// customSpeech is set to true only together with an assigned avatar, so avatar.Value is
		/// read only in that case. If no recording exists for this step, the packaged speech under
		/// the content folder is used.
		/// </summary>
		string SpeechFullPath(AvatarWithOwnerID? avatar, CatalogItem item, string sceneIdentifier, string stepIdentifier, string speechRelativePath){
			if (customSpeech) {
				string customSpeechPath = CustomSpeechPath (avatar.Value, item, sceneIdentifier, stepIdentifier);
				if (System.IO.File.Exists (customSpeechPath)) {
					return customSpeechPath;
				}
				// Otherwise it'll fall through the default speech
			}
			return htmlContentPathToBeRendered + "/" + speechRelativePath;
		}

		/// <summary>
		/// With recordings root R, scene "s1" and step "p2", the result is R/s1/p2.&lt;record
		/// extension&gt;.
		/// </summary>
		string CustomSpeechPath(AvatarWithOwnerID avatar, CatalogItem item, string sceneIdentifier, string stepIdentifier){
			string recordedSpeechesPath = AppConfig.GetRecordedSpeechesPath (item, avatar.ownerID);
			string customSpeechPath = string.Format ("{0}/{1}/{2}.{3}", recordedSpeechesPath, sceneIdentifier, stepIdentifier, AudioRecorder.RECORD_FILE_EXTENSION);

			this.Log ("Custom speech path " + customSpeechPath);
			return customSpeechPath;
		}

		/// <summary>
		/// In right-to-left content the page's next command is the visual previous, so the two
		/// commands swap. GoToNextPage mirrors this.
		/// </summary>
		void GoToPreviousPage(){

			if (contentDescriptor.langDirection == HTMLContentDescriptor.LangDirection.LTR) {
				ExecuteGoToPrevPageCommandInWebview ();
			} else {
				ExecuteGoToNextPageCommandInWebview ();
			}

		}

		void GoToNextPage(){

			if (contentDescriptor.langDirection == HTMLContentDescriptor.LangDirection.LTR) {
				ExecuteGoToNextPageCommandInWebview ();
			}
			else {
				ExecuteGoToPrevPageCommandInWebview ();
			}

		}

		void ExecuteGoToNextPageCommandInWebview(){
			string showButtonTemporarilySnippet = "buttonPressed('next')";
			webview.EvaluatingJavaScript (showButtonTemporarilySnippet);
		}

		void ExecuteGoToPrevPageCommandInWebview(){
			string showButtonTemporarilySnippet = "buttonPressed('prev')";
			webview.EvaluatingJavaScript (showButtonTemporarilySnippet);
		}


		/// <summary>
		/// Dispatches on message.path. The first group of checks uses exact matches; the later ones
		/// use Contains, so their order decides which branch wins when a path contains more than
		/// one keyword.
		/// </summary>
		void Webview_OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
		{

			this.Log ("Received a message from native");
			this.Log (message.rawMessage);
			this.Log (message.path);

			if (message.path == "back_or_close") {

				// On the home page, back closes the viewer. Elsewhere it leaves recording mode,
				// hides the recording buttons and tells the page to go back.
				if ( contentDescriptor.isHomepage(currentScene.identifier, currentStep.identifier) ) {
					CloseWebView ();
				}
				else {
					isInRecordingMode = false;
					ShowOrHideAudioRecoderButtons();
					ExecuteGoBackCommandInWebview ();
				}

			}
			else if (message.path == "read" ) {

				StartReadingStory ();

			}
			else if ( message.path == "contentshowbuttons" ) {

				ShowButtons ();

			}
			else if ( message.path == "contentpostroll") {
				CloseWebView ();
			}
			else if ( message.path == "next" ) {
				GoToNextPage ();

			}
			else if ( message.path == "prev" ) {
				GoToPreviousPage ();
			}
			else if ( message.path.Contains("contentupdate")){

				// The last two segments are the scene and the step. For example,
				// contentupdate/intro/2 gives scene "intro" and step "2".
				string[] components = message.path.Split ('/');
				string stepID = components [components.Length - 1];
				string sceneID = components [components.Length - 2];

				UpdateContent (sceneID, stepID);
				
			}
			else if (message.path.Contains ("contentaudio")) {

				string[] components = message.path.Split ('/');
				string action = components [components.Length - 1];

				// contentaudio/bird plays "bird" once. contentaudio/bird/loop loops it, and
				// contentaudio/bird/stop stops it. Any other third segment plays the sound once.
				if (components.Length == 2) {
					action = string.Empty;
				}
					
				string soundID = components [components.Length - 2];

				if (components.Length == 2) {
					soundID = components [components.Length - 1];
				}

				var sound = this.contentDescriptor.soundWithID (soundID);
				string soundRelativePath = sound.path;
				string soundPathInContents = htmlContentPathToBeRendered + "/" + soundRelativePath;
				// The loop flag only takes effect when PlayAudio creates a new source. A source
				// that already exists keeps the loop setting it was created with.
				if (action == "loop") {
					StartCoroutine(PlayAudio (soundID, soundPathInContents, true));
				}
				else if ( action == "stop" ) {
					StopAudio (soundID);
				}
				else {
					StartCoroutine(PlayAudio (soundID, soundPathInContents, false));
				}

			}
			else if (message.path.Contains ("contentgamificationparameters")) {
				PassGamificationParametersToWebView ();
			}
			else if (message.path.Contains ("select_avatar_for_listening")) {
				remoteAvatarSelectionArea();
				DisplayChooseAvatarToListen (currentItem);
			}
			else if (message.path.Contains ("select_avatar_for_recording")) {
				remoteAvatarSelectionArea ();
				DisplayChooseAvatarToRecord ();
			}
			else if (message.path.Contains ("avatar_selected")) {
				// The path is expected to start with avatar_selected. For example,
				// avatar_selected/listen/7 listens with owner 7, and any other action, such as
				// avatar_selected/record/7, records for owner 7. int.Parse throws if the id is not
				// a number.
				string[] compnents = message.path.Split ('/');
				string action = compnents [1];
				int avatarOwnerID = int.Parse (compnents [2]);

				if ( action == "listen" ) {
					startListeningStoryWithSpeechRecordedByAvatarWithOwnerID (avatarOwnerID);
				} else {
					startRecordingSpeechForAvatarWithOwnerID (avatarOwnerID);
				}

			}
			else if ( message.path.Contains("start_recording_speech") ) {
				// The recording target depends on customSpeechAvatar, which must already have been
				// set by an avatar selection for recording.
				StartCoroutine (startAudioRecord ());
			}
			else if ( message.path.Contains("stop_playing_speech")){
				stopPlayingSpeech ();
			}
			else if ( message.path.Contains("start_playing_speech") ) {
				StartCoroutine (startPlayingSpeech ());
			}
			else {
				this.LogWarning ("Unrecognized message received " + message.ToString());
			}
				
		}

		void StartReadingStory(){
			// Read mode mutes narration before the page is told to switch, so the next step change
			// plays no speech.
			this.isSpeechMuted = true;
			this.isInRecordingMode = false;
			string readStoryQuery = "buttonPressed(\"read\")";
			webview.EvaluatingJavaScript (readStoryQuery);
		}

		void StartListeningStory(){
			// Listening unmutes, so RefreshCurrentlyPlayedSpeech plays each step's speech, using
			// the custom recording when one was chosen.
			this.isSpeechMuted = false;
			this.isInRecordingMode = false;
			string listenStoryQuery = "buttonPressed(\"listen\")";
			webview.EvaluatingJavaScript (listenStoryQuery);
		}

		void enterRecordingMode(){
			isInRecordingMode = true;
			// Clearing the playback flag makes ShowOrHideAudioRecoderButtons fall into the idle
			// recording branch, which shows the record and play controls.
			isCurrentlyPlayingPreviouslyRecordedSound = false;
			string startRecordingModeQuery = "buttonPressed(\"record\")";
			webview.EvaluatingJavaScript (startRecordingModeQuery);
		}

		IEnumerator startAudioRecord(){

			// Records into the path that SpeechFullPath and isUserRecordedSpeechAvailable later
			// check for the same avatar, scene and step.
			Coroutine<AudioRecorder.RecordResult> recording = audioRecorder.StartRecording (CustomSpeechPath (customSpeechAvatar.Value,
				currentItem,
				currentScene.identifier,
				currentStep.identifier),
				20);

			isCurrentlyRecordingSound = true;
			ShowOrHideAudioRecoderButtons ();

			// Wait to finish recording
			yield return recording.coroutine;

			// Runs once the recorder's coroutine has finished, then clears the recording flag and
			// restores the idle controls.
			audioRecordingDidEnd ();

		}

		void stopPlayingSpeech(){
			// While the recorded speech is playing the stop button stops playback; otherwise, in
			// recording mode, it ends the recording.
			if (isCurrentlyPlayingPreviouslyRecordedSound) {
				audioSource.Stop ();
			} else if (isInRecordingMode) {
				audioRecorder.StopRecording ();
			}
		}

		/// <summary>
		/// Plays the current step's recording for the chosen avatar, if that file exists. The
		/// playback flag is set around the playback, so the stop button shows while it plays and
		/// the idle controls return afterwards. If the file does not exist, nothing changes.
		/// </summary>
		IEnumerator startPlayingSpeech(){

			isCurrentlyRecordingSound = false;

			string currentSpeechPath = CustomSpeechPath (customSpeechAvatar.Value,
				currentItem,
				currentScene.identifier,
				currentStep.identifier);

			if (System.IO.File.Exists (currentSpeechPath)) {
				isCurrentlyPlayingPreviouslyRecordedSound = true;
				ShowOrHideAudioRecoderButtons ();
				yield return StartCoroutine (PlaySoundAndWaitToEnd (currentSpeechPath));
				isCurrentlyPlayingPreviouslyRecordedSound = false;
				ShowOrHideAudioRecoderButtons ();
			}
		}

		/// <summary>
		/// Loads the file through WWW as a 2D streamed clip, then waits frame by frame until the
		/// source stops playing, whether it reached the end or stopPlayingSpeech stopped it.
		/// </summary>
		IEnumerator PlaySoundAndWaitToEnd(string soundPath) {

			string escapedURL = Uri.EscapeUriString ("file://" + soundPath);

			WWW clipWWW = new WWW(escapedURL);
			yield return clipWWW;

			audioSource.clip = clipWWW.GetAudioClip (false, true);
			audioSource.Play();

			while(audioSource.isPlaying){
				yield return null;
			}
		}

		void audioRecordingDidEnd(){
			isCurrentlyRecordingSound = false;
			hideAudioRecordingTimer ();
			ShowOrHideAudioRecoderButtons ();
		}

		void showAudioRecordingTimer() {
			webview.EvaluatingJavaScript ("startRecordTimer(" + audioRecorderMaximumTime +")");
		}

		void hideAudioRecordingTimer() {
			webview.EvaluatingJavaScript ("endRecordTimer()");
		}


		/// <summary>
		/// Outside recording mode all three controls are hidden. While recording or playing back,
		/// only the stop button shows. Otherwise record and play both show, and play is drawn at
		/// full opacity only if a recording exists for this step; if not, it is drawn at 0.5.
		/// </summary>
		void ShowOrHideAudioRecoderButtons(){

			if ( !isInRecordingMode ){
				ExecuteHideButtonCommandInWebview (stopRecordingSpeechButtonHTMLIdentifier);
				ExecuteHideButtonCommandInWebview (startRecordingSpeechButtonHTMLIdentifier);
				ExecuteHideButtonCommandInWebview (startPlayingSpeechButtonHTMLIdentifier);

			}
			else {
				if (isCurrentlyRecordingSound) {
					ExecuteShowButtonCommandInWebview (stopRecordingSpeechButtonHTMLIdentifier);

					ExecuteHideButtonCommandInWebview (startPlayingSpeechButtonHTMLIdentifier);
					ExecuteHideButtonCommandInWebview (startRecordingSpeechButtonHTMLIdentifier);

				} else if (isCurrentlyPlayingPreviouslyRecordedSound) {
					ExecuteShowButtonCommandInWebview (stopRecordingSpeechButtonHTMLIdentifier);

					ExecuteHideButtonCommandInWebview (startPlayingSpeechButtonHTMLIdentifier);
					ExecuteHideButtonCommandInWebview (startRecordingSpeechButtonHTMLIdentifier);
				} else {

					ExecuteHideButtonCommandInWebview (stopRecordingSpeechButtonHTMLIdentifier);

					ExecuteShowButtonCommandInWebview (startPlayingSpeechButtonHTMLIdentifier);
					ExecuteShowButtonCommandInWebview (startRecordingSpeechButtonHTMLIdentifier);

					if (isUserRecordedSpeechAvailable (customSpeechAvatar.Value, currentItem, currentScene, currentStep)) {
						ExecuteFadeButtonCommandInWebview (startPlayingSpeechButtonHTMLIdentifier, 1f);
					} else {
						ExecuteFadeButtonCommandInWebview (startPlayingSpeechButtonHTMLIdentifier, 0.5f);
					}

				}
			}
		}

		void ExecuteFadeButtonCommandInWebview(string id, float opacity) {

			// For example, this produces fadeButton("#peldanor_start_playing_speech_button",0.5).
			string command = "fadeButton(\"" + id + "\"," + opacity + ")";
			webview.EvaluatingJavaScript (command);
		}
			

		/// <summary>
		/// This sets only the avatar and leaves customSpeech unchanged, so recording does not
		/// change which speech is used for listening.
		/// </summary>
		void startRecordingSpeechForAvatarWithOwnerID(int avatarOwnerID){
			customSpeechAvatar = ContentSpeechRecordHelper.getAvatarWithOwnerID (avatarOwnerID);
			enterRecordingMode ();
		}

		bool isUserRecordedSpeechAvailable(AvatarWithOwnerID avatar, CatalogItem item, HTMLContentScene scene, HTMLContentStep step){

			string speechPath = CustomSpeechPath(avatar, item, scene.identifier, step.identifier);
			return System.IO.File.Exists (speechPath);
		}

		/// <summary>
		/// Clearing both fields makes SpeechFullPath return the packaged speech. Choosing any other
		/// owner makes it prefer that avatar's recordings.
		/// </summary>
		void startListeningStoryWithSpeechRecordedByAvatarWithOwnerID(int avatarOwnerId){
			// If the owner is the content owner
			if (avatarOwnerId == AvatarWithOwnerID.DefaultRecordOwnerID) {
				customSpeech = false;
				customSpeechAvatar = null;
			} else {
				customSpeech = true; // Mark for the user recoreded speech
				var avatar = ContentSpeechRecordHelper.getAvatarWithOwnerID (avatarOwnerId);
				customSpeechAvatar = avatar;
			}

			remoteAvatarSelectionArea ();
			StartListeningStory ();

		}

		void remoteAvatarSelectionArea(){
		}

		void showAvatarSelectionListForListening(){
		}

		#region AvatarSelectionListDelegate Methods
		/// <summary>
		/// Receives the id as text from the avatar selection list. int.Parse throws if the text is
		/// not a number.
		/// </summary>
		void OnAvatarSelectedToListen(string idStr) {
			int id = int.Parse (idStr);
			Debug.Log ("OnAvatarSelectedToListen -> id " + id);
			startListeningStoryWithSpeechRecordedByAvatarWithOwnerID(id);
		}

		void OnAvatarSelectedToRecord(string idStr) {
			int id = int.Parse (idStr);
			startRecordingSpeechForAvatarWithOwnerID(id);
		}
		#endregion

		/// <summary>
		/// Recording offers every avatar; listening, below, offers only avatars that have
		/// recordings for the item.
		/// </summary>
		void DisplayChooseAvatarToRecord(){
			List<AvatarWithOwnerID> avatarsWithCurrentParentAvatar = ContentSpeechRecordHelper.AllAvatars();
			AvatarSelectionHelper.ShowAvatarRecordSelection (this, avatarsWithCurrentParentAvatar);

		}

		void DisplayChooseAvatarToListen(CatalogItem item){
			List<AvatarWithOwnerID> avatarsWithRecordedSpeech = ContentSpeechRecordHelper.AvatarsWithRecordedSpeechesForItem(item);
			AvatarSelectionHelper.ShowAvatarListenSelection (this, avatarsWithRecordedSpeech);
		}

		Avatar getCurrentAvatar(){
			var currentChild = UserManagerStore.Instance.CurrentChild;
			var currentAvatar = currentChild.Avatar;
			return currentAvatar;
		}

		int currentChildID(){
			var currentChild = UserManagerStore.Instance.CurrentChild;
			return currentChild.ChildID;
		}

		/// <summary>
		/// Sends the page the data it needs for gamification. A guest gets only the locale and the
		/// debug flag, with every other argument null.
		/// </summary>
		void PassGamificationParametersToWebView() {

			User user = UserManagerStore.Instance.CurrentUser;
			string userLocale = user.Locale.ToString ();

			Avatar currentAvatar = getCurrentAvatar ();

			string isDebugString = "false";
			if (EnvironmentStore.Instance.environment == Environment.Quality) {
				isDebugString = "true";
			}

			if (user.IsGuest) {
				// The debug flag is passed as a bare JavaScript boolean, while the other values
				// are quoted strings.
				string passGamificationCommandQuery = "gamificationParameters(null,null,null,null,null,'" + userLocale + "',null," + isDebugString + ")";
				webview.EvaluatingJavaScript (passGamificationCommandQuery);

			}
			else {

				List<AvatarWithOwnerID> avatarsToBePassedToWebView = ContentSpeechRecordHelper.AllAvatars ();
				// The avatars are folded into JSON text, starting from the seed {"avatars":[ and
				// adding a comma after every element except the one whose index equals Count - 1.
				// Two avatars therefore give {"avatars":[{...},{...}]}. The finished JSON is
				// escaped again so it fits inside a single-quoted argument.
				string jsonAvatars = ListExtensions.Reduce<AvatarWithOwnerID, string> (avatarsToBePassedToWebView, delegate (AvatarWithOwnerID t, string previous, int index) {

					string name = t.avatar.Name;
					if (name == null) {
						name = string.Empty;
					}

					string serializedAvatar = previous + string.Format ("{{\"avatar_name\":\"{0}\",\"avatar_image\": \"{1}\", \"avatar_id\": \"{2}\" }}{3}", EscapeJavaScriptString (name), EscapeJavaScriptString (t.avatar.ImgPortrait), t.ownerID, index == avatarsToBePassedToWebView.Count - 1 ? string.Empty : ",");
					return serializedAvatar;
				}, "{\"avatars\":[") + "]}";

				string passGamificationCommandQuery = string.Format ("gamificationParameters('{0}','{1}','{2}','{3}','{4}','{5}','{6}',{7})", currentItem.id, EscapeJavaScriptString (jsonAvatars), currentChildID (), EscapeJavaScriptString (currentAvatar.Name), EscapeJavaScriptString (currentAvatar.ImgPortrait), userLocale, user.Locale.CountryCode, isDebugString);
				webview.EvaluatingJavaScript (passGamificationCommandQuery);

			}
		}

		/// <summary>
		/// If the id already has a source, Play restarts it without reloading the file. Otherwise a
		/// new source is added and placed in the map before the clip loads, so StopAudio can find
		/// it while loading is still in progress.
		/// </summary>
		IEnumerator PlayAudio(string audioID, string audioPath, bool loop){

			if (audioSourcesForAudioIDs.ContainsKey (audioID)) {
				var audioSourceForId = audioSourcesForAudioIDs [audioID];
				audioSourceForId.Play ();
			}
			else {
				var audioSourceForId = gameObject.AddComponent<AudioSource> ();
				audioSourceForId.loop = loop;
				audioSourcesForAudioIDs.Add (audioID, audioSourceForId);

				var audioClipFiber = LoadAudioClipFromPath(audioPath);
				// The inner enumerator is stepped by hand so that this coroutine can read its
				// final yielded value. That last Current is the clip, or null if none was
				// returned.
				while(audioClipFiber.MoveNext()){
					yield return null;
				}

				AudioClip audioClip = audioClipFiber.Current as AudioClip;
				if (audioClip != null) {
					audioSourceForId.clip = audioClip;
					audioSourceForId.Play ();
				}
			}

		}

		/// <summary>
		/// Yields null on each frame until the request is done, then yields the clip as its last
		/// value for PlayAudio to read.
		/// </summary>
		IEnumerator LoadAudioClipFromPath(string audioPath){
			WWW audioClipRequest = new WWW ("file://" + audioPath);

			while (!audioClipRequest.isDone) {
				yield return null;
			}

			AudioClip audioClip = audioClipRequest.GetAudioClip (false, true);
			yield return audioClip;
		}

		/// <summary>
		/// Stops, forgets and destroys the source, so the next PlayAudio for the same id reloads
		/// the file and applies its loop flag again. Unknown ids are ignored.
		/// </summary>
		void StopAudio(string audioID) {
			if (audioSourcesForAudioIDs.ContainsKey(audioID)) {

				AudioSource audioSource = audioSourcesForAudioIDs [audioID];
				audioSource.Stop();
				audioSourcesForAudioIDs.Remove (audioID);
				GameObject.Destroy (audioSource);

			}
		}

		void CloseWebView(){
			// Clearing alreadyRendering and the path lets Update start the next item. The
			// callbacks are removed so that the next Setup does not attach them twice.
			alreadyRendering = false;
			isWebviewBeingShown = false;
			htmlContentPathToBeRendered = null; // Reset the content to be rendered to be able to render the next one
			RemoveCallbacks ();
			// The frame rate is restored right away. The time scale and the catalog action wait
			// until the hide animation finishes.
			Application.targetFrameRate = originalApplicationTargetFrameRate;
			webview.Hide (false, UniWebViewTransitionEdge.Bottom, 0.4f, () => {
				Time.timeScale = 1f; // Bring back time scale
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));	
			});
		}

		/// <summary>
		/// Public entry point for evaluating any script in the page.
		/// </summary>
		public void ExecuteJS(string js){
			webview.EvaluatingJavaScript (js);
		}

		void ExecuteGoBackCommandInWebview(){
			string showButtonTemporarilySnippet = "buttonPressed('back')";
			webview.EvaluatingJavaScript (showButtonTemporarilySnippet);
		}

		void ExecuteShowButtonTemporarilyCommandInWebview(string buttonID) {
			string showButtonTemporarilySnippet = "showButtonTemporarily('" + buttonID + "')";
			webview.EvaluatingJavaScript (showButtonTemporarilySnippet);
		}

		void ExecuteShowButtonCommandInWebview(string buttonID){
			string showButtonSnippet = "showButton('" + buttonID + "')";
			webview.EvaluatingJavaScript (showButtonSnippet);
		}

		void ExecuteHideButtonCommandInWebview(string buttonID){
			string hideButtonSnippet = "hideButton('" + buttonID + "')";
			webview.EvaluatingJavaScript (hideButtonSnippet);
		}

		/// <summary>
		/// Creates res_peldanor for images, the stylesheet and the font, and src_peldanor for
		/// scripts. It then copies each file in turn, waiting for each copy to finish.
		/// </summary>
		IEnumerator InjectBundledResourcesToHtmlContent(string htmlContentPath){

			// Create necessary folders
			string peldaNorInjectedResourcesFolderPath = htmlContentPath + "/res_peldanor";
			Directory.CreateDirectory (peldaNorInjectedResourcesFolderPath);

			string peldaNorInjectedScriptsFolderPath = htmlContentPath + "/src_peldanor";
			Directory.CreateDirectory (peldaNorInjectedScriptsFolderPath);

			// Inject resourcces
			// Close Button
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/close_button.png", peldaNorInjectedResourcesFolderPath));
			// Listen Button
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/listen_button.png", peldaNorInjectedResourcesFolderPath));
			// Record Button
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/record_button.png", peldaNorInjectedResourcesFolderPath));
			// Play Button
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/play_button.png", peldaNorInjectedResourcesFolderPath));
			// Stop Button
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/stop_button.png", peldaNorInjectedResourcesFolderPath));
			// Read button
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/read_button.png", peldaNorInjectedResourcesFolderPath));
			// Box background
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/box_background.png", peldaNorInjectedResourcesFolderPath));
			// Box border
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/box_border.png", peldaNorInjectedResourcesFolderPath));
			// Previous button
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/previous_button.png", peldaNorInjectedResourcesFolderPath));
			// Next button
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/next_button.png", peldaNorInjectedResourcesFolderPath));

			// JS and CSS
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/jquery-2.1.0.min.js", peldaNorInjectedScriptsFolderPath));
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/peldanor.js", peldaNorInjectedScriptsFolderPath));
			// The stylesheet goes into the resources folder, matching the href that
			// InjectPeldaNorStylesIntoContent inserts.
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/peldanor.css", peldaNorInjectedResourcesFolderPath));


			// Fonts
			yield return StartCoroutine (CopyFileFromStreamingAssets("/html_inject/LondrinaSolid-Regular-small.otf", peldaNorInjectedResourcesFolderPath));
		}

		/// <summary>
		/// record.html gets the same script tags, but only if the package contains that file.
		/// Styles are added to index.html only.
		/// </summary>
		void InjectPeldaNorJavascriptIntoContent(string htmlContentPath) {
			string mainIndexFilePath = htmlContentPath + "/index.html";
			InjectPeldaNorJavascriptIntoHTMLFile (mainIndexFilePath);

			string recordingFilePath = htmlContentPath + "/record.html";
			if (File.Exists (recordingFilePath)) {
				InjectPeldaNorJavascriptIntoHTMLFile (recordingFilePath);	
			}

		}

		void InjectPeldaNorJavascriptIntoHTMLFile(string htmlFilePath) {

			string indexFileContents = File.ReadAllText (htmlFilePath);
			// The presence of "peldanor.js" in the file prevents a second injection. A file
			// without "</head>" is written back unchanged.
			if (indexFileContents.IndexOf ("peldanor.js") == -1) {

				// Replace inserts the tags before every occurrence of </head> in the file.
				indexFileContents = indexFileContents.Replace ("</head>", "<script type=\"text/javascript\" src=\"src_peldanor/jquery-2.1.0.min.js\"></script>" +
					"<script type=\"text/javascript\" src=\"src_peldanor/peldanor.js\"></script>" + "</head>");

				File.WriteAllText (htmlFilePath, indexFileContents);
			}
		}

		/// <summary>
		/// The existence of jquery.js at the package root acts as the marker. If it is missing, the
		/// TextAsset is written there and a script tag is added before &lt;/head&gt;. A package
		/// that already ships jquery.js is left untouched.
		/// </summary>
		void InjectJqueryIntoHTMLFile(string htmlFilePath, string basePath) {
			string jqueryFilePath = basePath + "/jquery.js";

			if (!File.Exists (jqueryFilePath)) {
				string indexFileContents = File.ReadAllText (htmlFilePath);

				using (StreamWriter sw = File.CreateText (jqueryFilePath)) {
					sw.Write (JQueryContents.text);
				}

				indexFileContents = indexFileContents.Replace ("</head>", "<script type=\"text/javascript\" src=\"jquery.js\"></script>" + "</head>");
				File.WriteAllText (htmlFilePath, indexFileContents);
			}
		}

		void InjectPeldaNorStylesIntoContent(string htmlContentPath) {
			string mainIndexFilePath = htmlContentPath + "/index.html";
			string indexFileContents = File.ReadAllText (mainIndexFilePath);
			// The presence of "peldanor.css" in the file keeps the stylesheet link from being
			// added twice.
			if (indexFileContents.IndexOf ("peldanor.css") == -1) {
				indexFileContents = indexFileContents.Replace ("</head>", "<link rel=\"stylesheet\" href=\"res_peldanor/peldanor.css\" /></head>"); 
				File.WriteAllText (mainIndexFilePath, indexFileContents);
			}
		}

		IEnumerator CopyFileFromStreamingAssets(string fileStreamingAssetsRelativePath, string destinationPath){
			var components = fileStreamingAssetsRelativePath.Split ('/');
			var fileName = components [components.Length - 1];

			string fullPath = "file://" + Application.streamingAssetsPath + fileStreamingAssetsRelativePath;
			if (Application.platform == RuntimePlatform.Android) {
				fullPath = Application.streamingAssetsPath + fileStreamingAssetsRelativePath;
			}

			WWW www = new WWW (fullPath);
			yield return www;

			File.WriteAllBytes (destinationPath + "/" + fileName, www.bytes);
		}

		/// <summary>
		/// Called on each step change and on a contentshowbuttons message. The close, previous and
		/// next buttons are shown only briefly, while the story buttons are shown to stay or are
		/// hidden.
		/// </summary>
		void ShowButtons(){


			if (isBackButtonVisible) {
				ExecuteShowButtonTemporarilyCommandInWebview (closeButtonHTMLIdentifier);
			} else {
				ExecuteHideButtonCommandInWebview (closeButtonHTMLIdentifier);
			}

			ExecuteShowOrHideButtonCommandInWebview (storyButtonsHTMLIdentifier, areStoryButtonsVisible, false);
			ExecuteShowOrHideButtonCommandInWebview (previousButtonHTMLIdentifier, isPreviousStepButtonVisible, true);
			ExecuteShowOrHideButtonCommandInWebview (nextButtonHTMLIdentifier, isNextStepButtonVisible, true);

			ShowOrHideAudioRecoderButtons ();

		}

		/// <summary>
		/// CSS selectors passed to the page's show, hide and fade functions. The story selector is
		/// a comma-separated list, so one call affects all three buttons.
		/// </summary>
		private static string closeButtonHTMLIdentifier = "#peldanor_close_button";
		private static string storyButtonsHTMLIdentifier = "#peldanor_record_button,#peldanor_listen_button,#peldanor_read_button";
		private static string previousButtonHTMLIdentifier = "#peldanor_previous_button";
		private static string nextButtonHTMLIdentifier = "#peldanor_next_button";
		private static string startRecordingSpeechButtonHTMLIdentifier = "#peldanor_start_recording_speech_button";
		private static string stopRecordingSpeechButtonHTMLIdentifier = "#peldanor_stop_speech_button";
		private static string startPlayingSpeechButtonHTMLIdentifier = "#peldanor_start_playing_speech_button";

		/// <summary>
		/// Maps a visibility flag to the page's show, show-temporarily or hide call.
		/// </summary>
		void ExecuteShowOrHideButtonCommandInWebview(string buttonID, bool show, bool temporary){
			if (show) {
				if (temporary) {
					ExecuteShowButtonTemporarilyCommandInWebview (buttonID);	
				}
				else {
					ExecuteShowButtonCommandInWebview (buttonID);
				}
			} else {
				ExecuteHideButtonCommandInWebview (buttonID);
			}
		}

		/// <summary>
		/// Calls the Android webview plugin's static EnableRemoteDebug method through the Java
		/// bridge. The using block releases the Java class reference afterwards.
		/// </summary>
		void EnableRemoteDebugOnAndroid(){

			if (Application.platform == RuntimePlatform.Android) {
				using (var pluginClass = new AndroidJavaClass("com.onevcat.uniwebview.UniWebView")) {
					pluginClass.CallStatic("EnableRemoteDebug");
				}
			}

		}

	}
}
