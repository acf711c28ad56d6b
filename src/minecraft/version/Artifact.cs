/*
 * Parses a colon-separated descriptor of the form group:name:version[:classifier][@ext] into its
 * parts, then derives the file name and the repository-relative path from them. The extension
 * defaults to jar.
 */
using System;

namespace RenroLor.minecraft.version
{
    public class Artifact
    {
        private String domain;
        private String name;
        private String version;
        private String classifier;
        private string ext = "jar";

        private String path;
        private String file;
        private string descriptor;
        private string memo;

        public Artifact(string descriptor)
        {
            this.descriptor = descriptor;
            String[] s = descriptor.Split(':');
            this.domain = s[0];
            this.name = s[1];
            int idx = s.Length - 1;
            // The @ext suffix is taken from the last segment and stripped before version or
            // classifier is read, so "a.b:c:1.0:x@zip" gives classifier x and ext zip.
            int at = s[idx].IndexOf('@');
            if (at != -1) {
                ext = s[idx].Substring(at + 1);
                s[idx] = s[idx].Substring(0, at);
            }
            this.version = s[2];
            if (s.Length > 3) {
                this.classifier = s[3];
            }
            this.file = name + "-" + version;
            if (classifier != null) {
                file = file + "-" + classifier;
            }
            this.file = file + "." + ext;
            // Example: "org.foo:bar:1.2" gives file bar-1.2.jar and path
            // org/foo/bar/1.2/bar-1.2.jar. A descriptor with fewer than three segments throws when
            // indexed.
            this.path = domain.Replace('.', '/') + "/" + name + "/" + version + "/" + file;
        }

        public string getLocalPath(string file) {
            // Puts the given root in front of the path unchanged and uses backslashes in the path,
            // so the root needs its own trailing separator.
            return file + path.Replace("/", "\\");
        }

        public string getDescriptor() { return descriptor; }

        public string getPath() { return path; }

        public string getDomain()
        {
            return domain;
        }

        public string getName()
        {
            return name;
        }

        public string getVersion()
        {
            return version;
        }

        public string getClassifier()
        {
            return classifier;
        }

        public string getExt()
        {
            return ext;
        }

        public string getMemo()
        {
            return memo;
        }

        public void setMemo(String v)
        {
            this.memo = v;
        }
    }
}
