#!/usr/bin/env bash
# Builds, starts a copy of src/ with start.sh on a free port, drives it over HTTP with curl,
# stops what it started and ends with "N passed, N failed".
set -u
top=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$top/src/GXML.csproj" -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
work=$(mktemp -d)
site=$work/site
cp -r "$top/src" "$site"
rm -rf "$site/obj"
port=18080
while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((port + 1)); done
bash "$top/start.sh" "$port" "$site" > "$work/start.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null; rm -rf "$work"' EXIT
B=http://127.0.0.1:$port
for i in $(seq 120); do
  [ "$(curl -s -o /dev/null -w '%{http_code}' "$B/Glogin.aspx")" = 200 ] && break
  sleep 1
done

passed=0 failed=0
ok() { if [ "$2" = 0 ]; then passed=$((passed + 1)); echo "ok   $1"; else failed=$((failed + 1)); echo "FAIL $1"; fi; }
# check NAME TEXT PATTERN: TEXT holds the fixed string PATTERN
check() { case "$2" in *"$3"*) ok "$1" 0 ;; *) ok "$1" 1; echo "     wanted: $3"; echo "     got: ${2:0:400}" ;; esac; }
# checknot NAME TEXT PATTERN: TEXT does not hold PATTERN
checknot() { case "$2" in *"$3"*) ok "$1" 1; echo "     unwanted: $3" ;; *) ok "$1" 0 ;; esac; }
jar=$work/jar
get() { curl -s -b "$jar" -c "$jar" "$B/$1"; }
# postback PAGE FIELD=VALUE...: a Web Forms postback with the page's view state
postback() {
  local page=$1 html vs ev; shift
  html=$(get "$page")
  vs=$(printf '%s' "$html" | sed -n 's/.*id="__VIEWSTATE" value="\([^"]*\)".*/\1/p')
  ev=$(printf '%s' "$html" | sed -n 's/.*id="__EVENTVALIDATION" value="\([^"]*\)".*/\1/p')
  local args=(--data-urlencode "__VIEWSTATE=$vs" --data-urlencode "__EVENTVALIDATION=$ev" -d Button1=1)
  for f in "$@"; do args+=(--data-urlencode "$f"); done
  curl -s -i -b "$jar" -c "$jar" "${args[@]}" "$B/$page"
}
# follow TEXT: goes where the alert's script sends the browser
follow() { curl -s -L -b "$jar" -c "$jar" "$B/$(printf '%s' "$1" | sed -n "s/.*window.location.href ='\([^']*\)'.*/\1/p")"; }
flat() { tr -d ' \r\n' < "$1"; }
code() { awk '$6 == "ValidateCode" { print $7 }' "$jar"; }
# login USER PASSWORD [CODE]: a new session that fetches the captcha and logs in
login() {
  rm -f "$jar"
  get ValidateCode.aspx > /dev/null
  postback Glogin.aspx "username=$1" "password=$2" "validatecode=${3:-$(code)}"
}

echo "# captcha"
rm -f "$jar"
get ValidateCode.aspx > "$work/code.png"
check "captcha is a PNG" "$(head -c 4 "$work/code.png" | od -An -c | tr -d ' ')" "211PNG"
[[ "$(code)" =~ ^[0-9]{4}$ ]]; ok "captcha digits in cookie ValidateCode" $?

echo "# login"
check "not logged in: sent to Glogin.aspx" "$(curl -s -i "$B/Gconfig.aspx")" "Location: /Glogin.aspx"
check "wrong code: alert" "$(login admin admin 99999)" "验证码错误"
check "wrong password: alert" "$(login admin nope)" "密码错误"
check "unknown user: alert" "$(login nobody admin)" "用户名不存在"
check "empty field: alert" "$(login admin '')" "不能为空"
check "right login: on to Gmlists.aspx" "$(login admin admin)" "Location: /Gmlists.aspx"
check "logged in: Gmclass.aspx opens" "$(get Gmclass.aspx)" 'name="addclassname"'

echo "# settings"
check "Gconfig.aspx shows Gxml.config" "$(get Gconfig.aspx)" 'value="/App_Data"'
postback Gconfig.aspx "TextTitle=新的网站" TextUrl=http://localhost/ TextGxmlDataPath=/App_Data TextGxmlPages=2 \
  TextGxmlTempletPath=/templet TextGxmlTempletEncoding=utf-8 TextGxmlWritePath=/html TextGxmlWriteName=view TextGxmlWriteTypes=html > /dev/null
check "Save writes SiteTitle into Gxml.config" "$(cat "$site/Gxml.config")" 'key="SiteTitle" value="新的网站"'
check "Save writes GxmlPages into Gxml.config" "$(cat "$site/Gxml.config")" 'key="GxmlPages" value="2"'
touch "$site/Web.config"; sleep 2
login admin admin > /dev/null
check "a saved setting counts after a restart" "$(get Gconfig.aspx)" 'value="新的网站"'

echo "# file list"
mkdir -p "$site/html/picfile/image" && echo x > "$site/html/picfile/image/photo.png"
check "dir=image lists its files" "$(get 'file_manager_json.ashx?dir=image&path=&order=name')" '"filename":"photo.png"'
echo x > "$site/html/picfile/image/README"
check "a file with no extension is listed" "$(get 'file_manager_json.ashx?dir=image&path=&order=name')" '"filename":"README"'
check "an unknown dir is refused" "$(get 'file_manager_json.ashx?dir=secret')" "Invalid Directory name."

echo "# password"
check "empty GconfigText: alert" "$(get 'Gconfigin.ashx?a=config&Gconfigkey=admin&GconfigText=')" "此设置不能为空"
get 'Gconfigin.ashx?a=config&Gconfigkey=GxmlDataPath&GconfigText=x' > /dev/null
check "a key other than the user's own is kept" "$(cat "$site/Gxml.config")" 'key="GxmlDataPath" value="/App_Data"'
check "change password: done" "$(get 'Gconfigin.ashx?a=config&Gconfigkey=admin&GconfigText=s3cret')" "操作成功"
check "new password logs in" "$(login admin s3cret)" "Location: /Gmlists.aspx"

echo "# categories"
check "empty category name: alert" "$(postback Gmclass.aspx addclassname=' ')" "分类名不能为空"
check "add category: done" "$(postback Gmclass.aspx addclassname=新闻)" "添加分类成功"
postback Gmclass.aspx addclassname=公告 > /dev/null
check "class.xml holds it" "$(flat "$site/plugin/class.xml")" "<classid>0</classid><classname>新闻</classname>"
check "classoption.html holds it" "$(cat "$site/plugin/classoption.html")" '<option value="1">公告</option>'
check "navigation.html holds it" "$(cat "$site/plugin/navigation.html")" '<a href="/html/0/index.html">新闻</a>'
check "plugin.xml holds it and the navigation" "$(cat "$site/plugin/plugin.xml")" '<pluginPath>plugin/class1.html</pluginPath><pluginLabel>$分类1$</pluginLabel>'
check "plugin.xml keeps plugin.html" "$(cat "$site/plugin/plugin.xml")" '<pluginLabel>$分类导航$</pluginLabel>'
[ -f "$site/App_Data/XmlData1.xml" ]; ok "its XmlData file exists" $?
check "rename category: done" "$(curl -s -b "$jar" --data-urlencode classname=要闻 "$B/Gconfigin.ashx?a=editclass&classoid=0")" "分类修改成功"
check "class.xml shows the new name" "$(cat "$site/plugin/class.xml")" "<classname>要闻</classname>"
check "navigation.html shows the new name" "$(cat "$site/plugin/navigation.html")" '>要闻</a>'
check "Gmclasslist.aspx lists it" "$(get Gmclasslist.aspx)" "value='要闻'"
check "delete category: done" "$(get 'Gconfigin.ashx?a=delclass&classoid=1')" "删除分类成功"
checknot "gone from class.xml" "$(cat "$site/plugin/class.xml")" "公告"
checknot "gone from navigation.html" "$(cat "$site/plugin/navigation.html")" "公告"
postback Gmclass.aspx "addclassname=图&文" > /dev/null
check "a name with & is escaped in plugin.xml" "$(cat "$site/plugin/plugin.xml")" "<pluginName>图&amp;文</pluginName>"
check "an empty category's index is written" "$(get 'Gmpagelist.ashx?classs=1')" "/html/1/index.html<br />"
curl -s -b "$jar" --data-urlencode "classname=图<文" "$B/Gconfigin.ashx?a=editclass&classoid=1" > /dev/null
check "a new name with < is escaped in plugin.xml" "$(cat "$site/plugin/plugin.xml")" "<pluginName>图&lt;文</pluginName>"

echo "# articles"
data=$site/App_Data/XmlData0.xml
check "empty title: alert" "$(postback Gmaddxml.aspx classs=0 addtitle= addcontent=x)" "文章标题、内容和分类不能为空"
check "no category chosen: alert" "$(postback Gmaddxml.aspx classs= addtitle=x addcontent=x)" "文章标题、内容和分类不能为空"
for t in 一 二 三; do added=$(postback Gmaddxml.aspx classs=0 "addtitle=文章$t" addauthor=作者 "addcontent=<p>正文$t</p>"); done
check "add article: done" "$added" "文章添加成功"
check "XmlData file holds it" "$(flat "$data")" "<id>2</id><title><![CDATA[文章三]]></title><author><![CDATA[作者]]></author><description><![CDATA[<p>正文三</p>]]>"
written=$(follow "$added")
check "after saving, the blocks and pages are written" "$written" "/html/0/view2.html"
check "the added article's page is written" "$(cat "$site/html/0/view2.html" 2>&1)" "<h1 id=\"article2\">文章三</h1>"
list=$(get 'Gmlists.aspx?classid=0')
check "list: the newest titles" "$list" ">文章三</a>"
checknot "list: not the oldest beyond GxmlPages" "$list" ">文章一</a>"
check "list: page links" "$list" '共2页 <a href="Gmlists.aspx?classid=0&Page=1">上一页</a>'
check "list Page=1: the oldest" "$(get 'Gmlists.aspx?classid=0&Page=1')" ">文章一</a>"
check "edit: the article is loaded" "$(get 'Gmeditxml.aspx?aid=1&page=1&classid=0')" 'value="文章二"'
edited=$(postback 'Gmeditxml.aspx?aid=1&page=1&classid=0' addtitle=改过的文章 addauthor=作者 "addcontent=<p>新的正文</p>" imageurl=)
check "edit: done" "$edited" "文章修改成功"
check "edit: a quote in page stays inside the script's string" "$(postback 'Gmeditxml.aspx?aid=1&page=1%27&classid=0' addtitle=改过的文章 addauthor=作者 "addcontent=<p>新的正文</p>" imageurl=)" "page=1\u0027&classs=0'"
check "edit: XmlData file holds the new title and content" "$(flat "$data")" "<id>1</id><title><![CDATA[改过的文章]]></title><author><![CDATA[作者]]></author><description><![CDATA[<p>新的正文</p>]]>"
follow "$edited" > /dev/null
check "after editing, its page is written" "$(cat "$site/html/0/view1.html" 2>&1)" "改过的文章"

echo "# publishing"
rm -f "$site/index.html" "$site/html/0/"*
check "Gmpagelist writes the site's pages" "$(get 'Gmpagelist.ashx?classs=0')" "/index.html<br />"
check "site index holds the titles" "$(cat "$site/index.html" 2>&1)" ">文章三</a>"
check "site index holds the block" "$(cat "$site/index.html" 2>&1)" '<ul class="block"><li><a href="/html/0/view2.html" title="文章三">'
check "category index holds the titles" "$(cat "$site/html/0/index.html" 2>&1)" ">文章三</a>"
check "category index holds the navigation" "$(cat "$site/html/0/index.html" 2>&1)" '<li class="selected"><a href="/html/0/index.html">要闻</a></li>'
check "an article page holds the article" "$(cat "$site/html/0/view2.html" 2>&1)" "<p>正文三</p>"
check "no classs: alert" "$(get Gmpagelist.ashx)" "缺少分类参数"
rm -f "$site/plugin/diyin0.html"
get Gmindexlist.ashx > /dev/null
check "Gmindexlist writes the block, newest first" "$(flat "$site/plugin/diyin0.html" 2>&1)" 'title="文章三">文章三</a>'
check "Gmindexlist with classs goes on to Gmpagelist" "$(curl -s -i -b "$jar" "$B/Gmindexlist.ashx?page=0&classs=0")" "Location: /Gmpagelist.ashx?page=0&classs=0"
check "edit block: done" "$(curl -s -b "$jar" -d TempletPath=/templet/diyin.html -d classid=0 -d StarNodes=1 -d EndNodes=0 -d WritePath=plugin/diyin0.html -d Tnumber=2 -d Cnumber=50 "$B/Gconfigin.ashx?a=editdiyin&diyinid=0")" "修改成功"
check "diyin.xml holds the new Tnumber" "$(flat "$site/plugin/diyin.xml")" "<Tnumber>2</Tnumber>"
check "Gdiyins.aspx shows it" "$(get Gdiyins.aspx)" "name='Tnumber' value='2'"
get Gmindexlist.ashx > /dev/null
check "the block's titles follow Tnumber" "$(cat "$site/plugin/diyin0.html")" ">文章...</a>"

echo "# deleting"
check "delete article: done" "$(get 'Gconfigin.ashx?a=delaxml&classid=0&aid=2&page=0')" "删除文章成功"
checknot "gone from the XmlData file" "$(flat "$data")" "<id>2</id>"
[ ! -e "$site/html/0/view2.html" ]; ok "its written page is removed" $?
check "delete article: a quote in page stays inside the script's string" "$(get 'Gconfigin.ashx?a=delaxml&classid=0&aid=0&page=0%27')" "page=0\u0027'"
check "delete block: done" "$(get 'Gconfigin.ashx?a=deldiyin&diyinid=0')" "删除成功"
checknot "gone from diyin.xml" "$(cat "$site/plugin/diyin.xml")" "<diyinid>0</diyinid>"
checknot "gone from diyins.html" "$(cat "$site/plugin/diyins.html")" '$最新文章$'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
