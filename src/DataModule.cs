using Firebase.Database;
using Firebase.Storage;

// Base of the data modules: the database and storage roots they all read and write.
public class DataModule {
    public DatabaseReference dataReference;
    public StorageReference storageReference;

    public virtual void Initialize() {
        dataReference = FirebaseDatabase.DefaultInstance.RootReference;
        storageReference = FirebaseStorage.DefaultInstance.GetReferenceFromUrl("gs://sample-project.example");
    }
}
