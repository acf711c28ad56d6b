/*
 * Keeps one shared list of profile view models and persists it as JSON in the base directory,
 * migrating a binary legacy file when no JSON file exists yet. LoadProfiles reads or converts the
 * stored data and hands it to PopulateFromModel, which fills Profiles and restores the selection.
 * Save goes the other way, rebuilding the backing ProfilesData from the view models and rewriting
 * the whole file. The selection is stored as an index: PopulateFromModel turns the index into
 * SelectedProfile, and Save turns SelectedProfile back into an index.
 */
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using RenroLor.lang;
using RenroLor.Legacy;
using RenroLor.Models.Profiles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;

namespace RenroLor.ViewModels
{
  public class ApplicationViewModel : ViewModelBase
  {
    private const string DataFileName = "profiles.json";

    /// <summary>
    /// Created on the first read of Current, with no locking; the private constructor leaves
    /// Current as the only way to get an instance.
    /// </summary>
    private static ApplicationViewModel _current;

    private bool isOffline = false;

    private ObservableCollection<ProfileViewModel> profiles = new ObservableCollection<ProfileViewModel>();

    /// <summary>
    /// The model that Save serializes; PopulateFromModel swaps in a new object and Save refills its
    /// profile list from Profiles.
    /// </summary>
    private ProfilesData data = new ProfilesData();

    public static ApplicationViewModel Current
    {
      get
      {
        if (_current == null)
        {
          _current = new ApplicationViewModel();
        }
        return _current;
      }
    }

    public bool IsOffline
    {
      get
      {
        return this.isOffline;
      }
      set
      {
        if (this.isOffline != value)
        {
          this.isOffline = value;
          OnPropertyChanged("IsOffline");
        }
      }
    }

    public ObservableCollection<ProfileViewModel> Profiles
    {
      get
      {
        return this.profiles;
      }
      private set
      {
        if (this.profiles != value)
        {
          this.profiles = value;
          OnPropertyChanged("Profiles");
        }
      }
    }

    /// <summary>
    /// Returns translation keys rather than display text; "tooltip.install" comes back only when a
    /// profile is selected and it is not installed.
    /// </summary>
    public string PlayInstallText
    {
      get
      {
        if (this.SelectedProfile != null)
        {
          if (!this.SelectedProfile.IsInstalled)
          {
            return "tooltip.install";
          }
          return "tooltip.play";
        }
        return "tooltip.play";
      }
    }

    private ProfileViewModel selectedProfile;
    public ProfileViewModel SelectedProfile
    {
      get
      {
        return selectedProfile;
      }
      set
      {
        if (selectedProfile != value)
        {
          selectedProfile = value;
          OnPropertyChanged("SelectedProfile");
        }
      }
    }

    private ApplicationViewModel()
    {
    }

    public void LoadProfiles()
    {
      // The JSON file takes priority; profiles.dat is read only when no JSON file exists.
      if (File.Exists(MCPaths.getBaseDirectory() + "\\" + DataFileName))
      {
        var json = File.ReadAllText(MCPaths.getBaseDirectory() + "\\" + DataFileName);
        ProfilesData profilesData = null;
        try {  
          // On a JsonException, profilesData stays null and the catch block runs before the load
          // continues.
          profilesData = JsonHelper.DeserializeObject<ProfilesData>(json);
        } catch (JsonException ex) {
          //Profiles json is corrupted or formatted wrong. 
          //We backup the data in file and use empty profile

          // A failed backup is not caught: it stops the load before the Save below can overwrite
          // the only copy.
          File.Copy(MCPaths.getBaseDirectory() + "\\" + DataFileName, MCPaths.getBaseDirectory() + "\\" + DataFileName + ".bak", true);
          // The raw file text is sent along with the exception, and any telemetry error is
          // swallowed so the recovery still runs.
          try {
            var appInsights = new TelemetryClient();
            appInsights.TrackException(ex, new Dictionary<string, string> { { "JsonString", json } });

          } catch {
            //we don't care if this fails
          }

          // Profiles and data are still empty here, so this overwrites the corrupted file with an
          // empty list, once the copy to .bak above has been made.
          Save();

          MessageBox.Show(Translate.GetTranslation("messagebox.corruptedprofiles"), Translate.GetTranslation("messagebox.corruptedconfig"));

        }

        // A null profilesData, as after a parse failure, becomes an empty ProfilesData, so the UI
        // starts with no profiles.
        PopulateFromModel(profilesData ?? new ProfilesData());
      } 
      else if (File.Exists(MCPaths.getBaseDirectory() + "\\profiles.dat"))
      {
        //read legacy profiles

        using (Stream legacyStream = File.Open(MCPaths.getBaseDirectory() + "\\profiles.dat", FileMode.Open))
        {
          BinaryFormatter formatter = new BinaryFormatter();
          // The custom binder resolves the serialized type names while the legacy object graph is
          // rebuilt.
          formatter.Binder = new BinaryFormatterTypeConverter();

          var legacyObj = (ProfileManager)formatter.Deserialize(legacyStream);
        
          if (legacyObj != null)
          {
            // This local shadows the field; PopulateFromModel stores it in the field, so the Save
            // after it writes this converted data.
            ProfilesData data = new ProfilesData();
            // With no legacy profiles, SelectedIndex keeps its default and an empty profile set is
            // saved.
            if (legacyObj.Profiles != null && legacyObj.Profiles.Count > 0)
            {
              data.SelectedIndex = legacyObj.SelectedIndex;
              foreach (Profile prof in legacyObj.Profiles)
              {
                ProfileData newProf = new ProfileData();
                newProf.Name = prof.Name;
                newProf.Location = prof.Location;
                newProf.VelroraVersion = prof.VelroraVersion;
                // The legacy Forge field maps to ForgeVersion; the other fields keep their names.
                newProf.ForgeVersion = prof.Forge;
                newProf.Mods = new List<ModData>();

                foreach (Mod mod in prof.Mods)
                {
                  ModData newMod = new ModData(mod.Location);
                  newMod.Name = mod.Name;
                  newMod.Version = mod.Version;
                  newMod.Location = mod.Location;
                  newMod.URL = mod.URL;
                  newProf.Mods.Add(newMod);
                }

                newProf.Installed = prof.Installed;

                data.Profiles.Add(newProf);
              }
            }
            
            PopulateFromModel(data);
            Save();
          }
        }

        // Runs after the using block has closed the stream, and after the converted data was
        // saved, so the conversion does not run again.
        File.Delete(MCPaths.getBaseDirectory() + "\\profiles.dat");

      }

    }

    private void PopulateFromModel(ProfilesData data)
    {
      this.data = data;

      // The existing collection is cleared and refilled rather than replaced, so anything bound to
      // Profiles keeps the same instance.
      Profiles.Clear();

      foreach (ProfileData profileData in data.Profiles)
      {
        Profiles.Add(new ProfileViewModel(profileData));
      }

      // With three profiles, index 2 selects the last one, while index 3 fails this test and
      // leaves SelectedProfile as it was.
      if (data.SelectedIndex < Profiles.Count)
      {
        this.SelectedProfile = Profiles[data.SelectedIndex];
      }
    }

    public void Save()
    {
      // With profiles but no selection, index 0 is stored and the first profile becomes selected;
      // with no profiles, only the index is reset.
      if (Profiles.Count == 0 || SelectedProfile == null)
      {
        data.SelectedIndex = 0;
        if (Profiles.Count > 0)
        {
          this.SelectedProfile = Profiles[0];
        }
      } else
      {
        data.SelectedIndex = Profiles.IndexOf(SelectedProfile);
      }

      data.Profiles.Clear();
      foreach (ProfileViewModel profileViewModel in Profiles)
      {
        ProfileData profileData = profileViewModel.ToModel(true);          
        data.Profiles.Add(profileData);
      }

      string json = JsonHelper.SerializeObject(data);
      // The whole file is rewritten on each Save.
      File.WriteAllText(MCPaths.getBaseDirectory() + "\\" + DataFileName, json, Encoding.UTF8);
    }

    /// <summary>
    /// Returns the first profile whose name matches exactly, using case-sensitive comparison, or
    /// null when none does.
    /// </summary>
    public ProfileViewModel GetProfile(string name)
    {
      foreach (ProfileViewModel prof in this.Profiles)
      {
        if (prof.Name == name)
        {
          return prof;
        }
      }
      return null;
    }
  }
}
