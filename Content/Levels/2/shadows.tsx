<?xml version="1.0" encoding="UTF-8"?>
<tileset version="1.10" tiledversion="1.10.2" name="shadows" tilewidth="32" tileheight="32" tilecount="1024" columns="32">
 <image source="sheet_shadows.png" width="1024" height="1024"/>
 <tile id="0">
  <properties>
   <property name="tileType" value="ground"/>
  </properties>
 </tile>
 <tile id="1">
  <properties>
   <property name="tileType" value="ground"/>
   <property name="corner" value="lowerright"/>
  </properties>
 </tile>
 <tile id="2">
  <properties>
   <property name="tileType" value="ground"/>
   <property name="corner" value="lowerleft"/>
  </properties>
 </tile>
 <tile id="3">
  <properties>
   <property name="tileType" value="ground"/>
   <property name="corner" value="upperright"/>
  </properties>
 </tile>
 <tile id="4">
  <properties>
   <property name="tileType" value="ground"/>
   <property name="corner" value="upperleft"/>
  </properties>
 </tile>
 <tile id="5">
  <properties>
   <property name="tileType" value="ground"/>
   <property name="corner" value="lowerright2-1"/>
  </properties>
 </tile>
 <tile id="6">
  <properties>
   <property name="tileType" value="ground"/>
   <property name="corner" value="lowerleft2-1"/>
  </properties>
 </tile>
 <tile id="7">
  <properties>
   <property name="tileType" value="ground"/>
   <property name="corner" value="lowernull"/>
  </properties>
 </tile>
 <tile id="8">
  <properties>
   <property name="tileType" value="death"/>
  </properties>
 </tile>
 <tile id="9">
  <properties>
   <property name="tileType" value="springboard"/>
  </properties>
 </tile>
 <tile id="10">
  <properties>
   <property name="tileType" value="jumppad"/>
  </properties>
 </tile>
</tileset>
