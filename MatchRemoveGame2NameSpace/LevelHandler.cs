/*
 * Keeps the player's per-level scores and settings in an XML file in isolated storage, and loads
 * pack and level definitions as XML from bundled content or from isolated-storage copies. The
 * constructor loads the score file into the shared scorelist. If loading fails for any reason, it
 * builds a zero-score entry for every level of every pack and writes that out. Score, play-count,
 * sound and status changes all alter scorelist in memory. setScore, setFBstatus and setSoundsOn
 * then rewrite the whole file, while addPlayTime changes only memory until the next such write.
 */
using System;
using MatchRemoveGame2NameSpace.Screens;
using GamePlayScreen = MatchRemoveGame2NameSpace.Screens.GamePlayScreen;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace MatchRemoveGame2NameSpace
{
		class LevelHandler : ILevelHandler
		{
				/// <summary>
				/// Shared in-memory score state; every save serializes this whole object, so any
				/// change made to it directly is kept by the next write.
				/// </summary>
				public LevelScoreList scorelist;
				/// <summary>
				/// Running sum of all level scores, built while loading the file and raised by each
				/// improvement that setScore records.
				/// </summary>
				int totalLeds;

				public LevelHandler()
				{
						readScores ();
				}

				/// <summary>
				/// The catch takes any failure, such as a missing file or unreadable XML, as having
				/// no saved data.
				/// </summary>
				void readScores()
				{
						string filename = "highscores.xml";
						IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

						try {
								using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream (filename, FileMode.Open, storage)) {
										using (StreamReader reader = new StreamReader (fileStream)) {
												XmlSerializer ser = new XmlSerializer (typeof(LevelScoreList));
								
												scorelist = (LevelScoreList)ser.Deserialize (fileStream);
												// Each stored level score adds to the total; for
												// example, scores 3, 0 and 2 give 5.
												for (int i = 0; i < scorelist.scores.Count; i++) {
														totalLeds += scorelist.scores [i].score;
												}
										}
								}
						} catch {
								// Builds one zero-score entry per level, for packs 1 to
								// packData().Count and levels 1 to that pack's list length, so
								// pack 2 level 4 becomes LevelScore(2, 4, 0).
								List<GamePlayScreen.PackInfo> packs = packData ();
								List<LevelScore> scores = new List<LevelScore> ();
								scorelist = new LevelScoreList ();
			
								scorelist.scores = scores;
								scorelist.fb_like = 0;
								scorelist.totalPlayed = 0;
								scorelist.unlockedLevels = 0;
								scorelist.soundsOn = true;
								scorelist.hintUsed = 0;
								// The player id is the current UTC time written as text down to
								// sub-second digits.
								scorelist.playerid = DateTime.UtcNow.ToString( "yyyy-MM/dd-HH:mm:ss-fffffff" );

								for (int i = 0; i < packs.Count; i++) {
										List<GamePlayScreen.LevelInfo> levels = levelNames (i + 1);
										for (int j = 0; j < levels.Count; j++) {
												scorelist.scores.Add (new LevelScore (i + 1, j + 1, 0));
										}
								}

								// Writing the fresh list at once means the next construction finds
								// a file to load.
								using (TextWriter writer = new StreamWriter (new IsolatedStorageFileStream (filename, FileMode.Create, storage))) {
										var serializer = new XmlSerializer (typeof(LevelScoreList));
										serializer.Serialize (writer, scorelist);
										writer.Close ();
								}
								return;
						}
				}

				/// <summary>
				/// Reads the descriptor of each of the six bundled packs and keeps only its name
				/// and image.
				/// </summary>
				public List<GamePlayScreen.PackInfo> packData()
				{
						const int packs = 6;

						List<GamePlayScreen.PackInfo> list = new List<GamePlayScreen.PackInfo> ();

						for (int i = 0; i < packs; i++) {
								GamePlayScreen.LevelPack pack;

								using( Stream stream = TitleContainer.OpenStream("Content/levels/pack_" + (i + 1) + "/pack_" + (i + 1) + "_data.xml") ){
										using (StreamReader reader = new StreamReader (stream)) {
												pack = (GamePlayScreen.LevelPack)new XmlSerializer (typeof(GamePlayScreen.LevelPack)).Deserialize (stream);
										}
								}

								GamePlayScreen.PackInfo info = new GamePlayScreen.PackInfo ();
								info.name = pack.name;
								info.image = pack.image;
								list.Add (info);
						}

						return list;
				}

				/// <summary>
				/// Maps pack numbers 1 to 6 to localized titles; any other number gives a single
				/// space.
				/// </summary>
				public string packName(int packNum)
				{
						switch (packNum) {
						case 1 :
								return Localization.String_Pack_RenlevanOffice;
						case 2 :
								return Localization.String_Pack_LazyLab;
						case 3 :
								return Localization.String_Pack_StaffSergeant;
						case 4 :
								return Localization.String_Pack_UraniumUndertaker;
						case 5 :
								return Localization.String_Pack_FunnyForester;
						case 6 :
								return Localization.String_Pack_RenlevanRoyale;
						default:
								return " ";
						}
				}

				public List<GamePlayScreen.LevelInfo> levelNames( int packNum )
				{
						// Pack 0 lists the level_*.xml files in isolated storage and uses each
						// file name as the level name, instead of reading a pack descriptor.
						if ( packNum == 0 ) { // editor
								List<GamePlayScreen.LevelInfo> names = new List<GamePlayScreen.LevelInfo> ();

								IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication ();

								foreach (string file in storage.GetFileNames("level_*.xml")) {
										GamePlayScreen.LevelInfo info = new GamePlayScreen.LevelInfo ();
										info.name = file;
										names.Add (info);
								}

								return names;
						}
						GamePlayScreen.LevelPack pack;

						using( Stream stream = TitleContainer.OpenStream("Content/levels/pack_" + packNum + "/pack_" + packNum + "_data.xml") ){
								using (StreamReader reader = new StreamReader (stream)) {
										pack = (GamePlayScreen.LevelPack)new XmlSerializer (typeof(GamePlayScreen.LevelPack)).Deserialize (stream);
								}
						}

						return pack.levels;
				}

				/// <summary>
				/// An isolated-storage file named pack_N_level_M.xml, as written by saveLevel,
				/// takes precedence over the bundled Content/levels/pack_N/level_M.xml.
				/// </summary>
				public GamePlayScreen.Level loadLevel( int packNum, int levelNum )
				{
						GamePlayScreen.Level level;

						IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

						string filename_iso = "pack_" + packNum + "_level_" + levelNum + ".xml";
						string filename_file = "Content/levels/pack_" + packNum + "/level_" + levelNum + ".xml";

						if (storage.FileExists ( filename_iso )) {

								using (StreamReader sr = new StreamReader (new IsolatedStorageFileStream (filename_iso, FileMode.Open, storage))) {
										while (!sr.EndOfStream) {
												sr.ReadLine ();
										}
										sr.Close ();
								}

								using (TextReader reader = new StreamReader (new IsolatedStorageFileStream (filename_iso, FileMode.Open, storage))) {
										level = (GamePlayScreen.Level)new XmlSerializer (typeof(GamePlayScreen.Level)).Deserialize (reader);
										reader.Close ();
								}
								return level;
						}

						using( Stream stream = TitleContainer.OpenStream(filename_file) ){
								using (StreamReader reader = new StreamReader (stream)) { 
										level = (GamePlayScreen.Level)new XmlSerializer (typeof(GamePlayScreen.Level)).Deserialize (stream);
								}
						}

						return level;
				}

				/// <summary>
				/// Replaces any earlier copy, so the next loadLevel for this pack and level returns
				/// levelData instead of the bundled version.
				/// </summary>
				public void saveLevel( int packNum, int levelNum, GamePlayScreen.Level levelData )
				{
						IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

						using (TextWriter writer = new StreamWriter (new IsolatedStorageFileStream ("pack_" + packNum + "_level_" + levelNum + ".xml", FileMode.Create, storage))) {
								var serializer = new XmlSerializer (typeof(GamePlayScreen.Level));
								serializer.Serialize (writer, levelData);
								writer.Close ();
						} 
				}

				/// <summary>
				/// Returns one more than the highest number found in the editor file names, or 1 if
				/// there are none; for example, level_2.xml and level_7.xml give 8. Only the first
				/// run of digits in each name is parsed.
				/// </summary>
				public int getUnusedEditorLevelNumber()
				{
						IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication ();

						int levelNum = 1;

						foreach (string file in storage.GetFileNames("level_*.xml")) {
								int number = int.Parse (Regex.Match (file, @"\d+").Value);
								if ( number >= levelNum )
										levelNum = number + 1;
						}

						return levelNum;
				}

				/// <summary>
				/// Scores come back in the order their entries appear in scorelist, which is level
				/// order for a freshly built list.
				/// </summary>
				public List<int> packScores( int packNum )
				{
						List<int> scores = new List<int> ();

						for (int i = 0; i < scorelist.scores.Count; i++) {
								if ( scorelist.scores [i].pack == packNum )
										scores.Add( scorelist.scores [i].score );
						}
						return scores;
				}

				/// <summary>
				/// Increments both the global and the level's play count and returns the level's
				/// new count. An unknown pack and level returns 0 and counts nothing.
				/// </summary>
				public int addPlayTime( int packNum, int levelNum )
				{
						for (int i = 0; i < scorelist.scores.Count; i++) {
								if (scorelist.scores [i].pack == packNum && scorelist.scores [i].level == levelNum) {
										scorelist.totalPlayed++;
										scorelist.scores [i].played ++;
										return scorelist.scores [i].played;
								}
						}
						return 0;
				}
				
				/// <summary>
				/// Only a higher score is stored, and beating a zero score also counts one more
				/// unlocked level. The return is the improvement: a stored 1 and a new 3 return 2
				/// and add 2 to totalLeds. With no improvement or no matching entry it returns 0.
				/// The file is rewritten in every case.
				/// </summary>
				public int setScore( int packNum, int levelNum, int score ){
						int previousScore;

						foreach ( LevelScore item in scorelist.scores ) {
								if ( item.pack == packNum && item.level == levelNum && item.score < score ) {
										if ( item.score == 0 )
												scorelist.unlockedLevels++;
										previousScore = item.score;
										item.score = score;
										totalLeds += score - previousScore;
										updateHighscores ( packNum, levelNum, score );
										return score - previousScore;
								}
						}
						updateHighscores ( packNum, levelNum, score );
			
						return 0;
				}

		/// <summary>
		/// Replaces the score file with a serialization of the whole in-memory scorelist.
		/// </summary>
		public void updateHighscores( int packNum, int levelNum, int score )
		{
			string filename = "highscores.xml";
			IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();				
	
			using (TextWriter writer = new StreamWriter (new IsolatedStorageFileStream (filename, FileMode.Create, storage))) {
				var serializer = new XmlSerializer (typeof(LevelScoreList));
				serializer.Serialize (writer, scorelist);
				writer.Close ();
			}
		}

		/// <summary>
		/// Deleting the file makes readScores fail to open it, so it rebuilds zeroed scores with a
		/// new player id and default settings and writes them.
		/// </summary>
		public void clearScores() {
				string filename = "highscores.xml";
				IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
				if(storage.FileExists( filename )){
						storage.DeleteFile(filename);
				}
				readScores ();
		}

				/// <summary>
				/// Stores the status and rewrites the whole score file at once.
				/// </summary>
				public void setFBstatus ( int status )
				{
						scorelist.fb_like = status;

						string filename = "highscores.xml";
						IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication ();				
			
						using (TextWriter writer = new StreamWriter (new IsolatedStorageFileStream (filename, FileMode.Create, storage))) {
								var serializer = new XmlSerializer (typeof(LevelScoreList));
								serializer.Serialize (writer, scorelist);
								writer.Close ();
						}
				}

				/// <summary>
				/// Stores the setting and rewrites the whole score file at once.
				/// </summary>
				public void setSoundsOn ( bool soundsOn )
				{
						scorelist.soundsOn = soundsOn;

						string filename = "highscores.xml";
						IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication ();				
			
						using (TextWriter writer = new StreamWriter (new IsolatedStorageFileStream (filename, FileMode.Create, storage))) {
								var serializer = new XmlSerializer (typeof(LevelScoreList));
								serializer.Serialize (writer, scorelist);
								writer.Close ();
						}
				}

				public LevelScoreList getScoreList()
				{
						return scorelist;
				}
		}

		/// <summary>
		/// Root of the score file. XmlSerializer maps each public property to an element, and
		/// properties not set when a fresh file is built keep their type defaults.
		/// </summary>
		public class LevelScoreList
		{
				public	List<LevelScore>	scores { get; set; }
				public	string				playerid { get; set; }
				public	int					fb_like { get; set; }
				public	int					matchesBurned { get; set; }
				public	int					matchesDropped { get; set; }
				public	int					diamondsDropped { get; set; }
				public	int					totalPlayed { get; set; }
				public	int					unlockedLevels { get; set; }
				public	bool				persistencyAward { get; set; }
				public bool					soundsOn { get; set; }
				public int					hintUsed { get; set; }
		}

		public class LevelScore
		{
				public	int	pack	{ get; set; }
				public	int	level	{ get; set; }
				public	int	score	{ get; set; }
				public	int	played	{ get; set; }

				/// <summary>
				/// XmlSerializer needs this parameterless constructor to rebuild entries while
				/// deserializing.
				/// </summary>
				public LevelScore(){}

				public LevelScore( int packNum, int levelNum, int score)
				{
						this.pack = packNum;
						this.level = levelNum;
						this.score = score;
				}
		}
}
